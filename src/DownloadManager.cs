/*
 * Fetches images and audio from the server's file.php endpoint and keeps images as PNG files in an
 * Images folder under the temporary cache path. Image requests build a cache key from a folder, an
 * id and a name. A cached file is read from disk; otherwise the texture is downloaded and saved,
 * then turned into a sprite for a UI Image or handed to a callback. Each coroutine yields its
 * result as its last value, so callers run it to the end and read the enumerator's Current. Audio
 * is downloaded on every request and is not written to the cache, and GetManager finds or creates
 * the scene object that runs the coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class DownloadManager : MonoBehaviour
{
    /// <summary>
    /// Receives the loaded texture, which is null when neither the cache nor the download produced
    /// one.
    /// </summary>
    public delegate void OnTextureLoaded(Texture tex);

    /// <summary>
    /// Groups a target Image with the cache folder and id that an image request uses.
    /// </summary>
    public class DataInfo
    {
        public Image image;
        public string filename;
        public string id;
        public DataInfo(Image image, string filename, string id)
        {
            this.image = image;
            this.filename = filename;
            this.id = id;
        }
    }

    /// <summary>
    /// These starters run the matching IGetTexture coroutine on this component, so the work stops
    /// if this object is destroyed or its GameObject is deactivated.
    /// </summary>
    public void GetTexture(Image image, string filename, string id, string name = "")
    {
        StartCoroutine(IGetTexture(image, filename, id, name));
    }
    public void GetTexture(Image image, string filename, string id, string name, OnTextureLoaded endAction)
    {
        StartCoroutine(IGetTexture(image, filename, id, name, endAction));
    }
    /// <summary>
    /// Wraps the parameterless action in a lambda that ignores the texture argument.
    /// </summary>
    public void GetTexture(Image image, string filename, string id, string name, UnityAction endAction)
    {
        StartCoroutine(IGetTexture(image, filename, id, name, tex => endAction()));
    }

    /// <summary>
    /// Follows the same cache-or-download path as IGetTexture, but builds a Sprite without touching
    /// any Image. With isDownSize the query starts with r=3, giving file.php?r=3&amp;id=12; without
    /// it the URL becomes file.php?&amp;id=12. endAction gets no arguments and runs before the
    /// sprite is yielded, so callers read the sprite from Current once the coroutine has finished.
    /// </summary>
    public IEnumerator IGetSprite(string filename, string id, string name, UnityAction endAction, bool isDownSize)
    {
        Texture2D texture = null;

        // Cache key is folder/id_name, so an empty name with id 12 in AvatarIcon gives
        // AvatarIcon/12_. GetPath then adds the cache directory and .png.
        filename = filename + "/" + id + "_" + name;
        if (IsFileExist(filename))
        {
            texture = LoadTexture(filename);
            Debug.Log("Loaded from Offline: " + filename + "\n" + GetPath(filename));
        }
        else
        {
            string url = APIManager.GetBaseURL() + "file.php?" + (isDownSize ? "r=3" : "");
            if (!string.IsNullOrEmpty(id))
            {
                url += "&id=" + WWW.EscapeURL(id);
            }
            if (!string.IsNullOrEmpty(name))
            {
                url += "&name=" + WWW.EscapeURL(name);
            }

            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("DownloadTextureError: url = " + url + "\n" + www.error);
            }
            else
            {
                texture = DownloadHandlerTexture.GetContent(www);
                // Saving under the key means the next request with the same folder, id and name is
                // read from disk.
                SaveTexture(filename, texture);
                Debug.Log("Loaded from Online: " + filename + "\n" + url);
            }
        }

        yield return null;

        Sprite sprite = null;
        if (texture != null)
        {
            sprite = Sprite.Create(texture, new Rect(0f, 0f,
            texture.width, texture.height), new Vector2(0.5f, 0.5f));
            Debug.Log("DLManager: " + filename + ", " + texture.width + ", " + texture.height);
            // The sprite takes the cache key as its name, which the log line above also prints.
            sprite.name = filename;
        }

        if (endAction != null)
        {
            endAction();
        }

        yield return sprite;
    }

    public IEnumerator IGetTexture(Image image, string filename, string id, string name = "")
    {
        yield return StartCoroutine(IGetTexture(image, filename, id, name, false, null));
    }
    public IEnumerator IGetTexture(Image image, string filename, string id, string name, UnityAction endAction)
    {
        yield return StartCoroutine(IGetTexture(image, filename, id, name, false, tex => endAction()));
    }
    public IEnumerator IGetTexture(Image image, string filename, string id, string name, OnTextureLoaded endAction)
    {
        yield return StartCoroutine(IGetTexture(image, filename, id, name, false, endAction));
    }
    /// <summary>
    /// Hides the image while loading by setting its alpha to 0 instantly unless dontHideOnLoad is
    /// set. It then resolves the texture from cache or server, assigns a sprite and restores alpha
    /// to 1. Passing a null image only fetches the texture, as the how-to pages in
    /// EventTopController do.
    /// </summary>
    public IEnumerator IGetTexture(Image image, string filename, string id, string name, bool dontHideOnLoad, OnTextureLoaded endAction)
    {
        Texture2D texture = null;
        // Id "0" ends the coroutine at once: no fade, no change to the image, no callback, and
        // Current stays null.
        if (id.Equals("0"))
        {
            yield break;
        }

        if (image != null && !dontHideOnLoad) {
            image.DOFade(0f, 0f);
        }

        filename = filename + "/" + id + "_" + name;
        if (IsFileExist(filename))
        {
            texture = LoadTexture(filename);
        }
        else
        {
            // The query always begins with "?&", for example file.php?&id=12&name=a.
            string url = APIManager.GetBaseURL() + "file.php?";
            if (!string.IsNullOrEmpty(id))
            {
                url += "&id=" + WWW.EscapeURL(id);
            }
            if (!string.IsNullOrEmpty(name))
            {
                url += "&name=" + WWW.EscapeURL(name);
            }

            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("DownloadTextureError: url = " + url + "\n" + www.error);
            }
            else
            {
                texture = DownloadHandlerTexture.GetContent(www);
                SaveTexture(filename, texture);
                Debug.Log("Loaded from Online: " + filename + "\n" + url);
            }
        }
        
        if (texture != null && image != null)
        {
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f,
            texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = id ?? "";
            image.sprite = sprite;
        } else if (image != null) {
            image.sprite = null;
            if (image.transform != null) {
                Text errortext = Instantiate(
                        Resources.Load<GameObject>("_Debug/ImageNotFoundText")
                        ).GetComponent<Text>();
                errortext.alignment = TextAnchor.MiddleCenter;
                // SetParent keeps the world transform by default, so the scale is reset afterwards
                // and the offsets are zeroed to make the label's edges match its anchors inside
                // the image.
                errortext.transform.SetParent(image.transform);
                errortext.transform.localScale = new Vector3(1f, 1f, 1f);
                errortext.gameObject.name = filename + "\n" + id;
                errortext.text = image.gameObject.name + "\n" + errortext.gameObject.name;
                RectTransform rectTransform = errortext.GetComponent<RectTransform>();
                rectTransform.offsetMin = new Vector2(0, 0);
                rectTransform.offsetMax = new Vector2(0, 0);
            }
        }

        // Alpha is restored whether or not a texture arrived.
        if (image != null) image.DOFade(1f, 0f);

        if (endAction != null)
        {
            endAction(texture);
        }

        // This is the last yielded value, which callers read through Current.
        yield return texture;
    }

    /// <summary>
    /// Re-encodes the texture as PNG and creates the key's subfolder, such as Images/AvatarIcon,
    /// before writing; an earlier file with the same key is overwritten.
    /// </summary>
    private void SaveTexture(string name, Texture2D tex)
    {
        string path = GetPath(name);
        byte[] data = tex.EncodeToPNG();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }
    private bool IsFileExist(string name)
    {
        return File.Exists(GetPath(name));
    }
    /// <summary>
    /// Reads the cached PNG and takes width and height from its IHDR chunk, stored big-endian in
    /// bytes 16–19 and 20–23. For example, bytes 00 00 02 00 give ((0*256+0)*256+2)*256+0 = 512.
    /// LoadImage then replaces the texture's contents and size with the decoded image. A file
    /// shorter than 24 bytes throws IndexOutOfRangeException.
    /// </summary>
    private Texture2D LoadTexture(string name)
    {
        FileStream fs = new FileStream(GetPath(name), FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fs);
        byte[] data = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();
        int pos = 16;
        int width = 0;
        for (int i = 0; i < 4; i++)
        {
            width = width * 256 + data[pos++];
        }
        int height = 0;
        for (int i = 0; i < 4; i++)
        {
            height = height * 256 + data[pos++];
        }
        Texture2D tex = new Texture2D(width, height);
        tex.LoadImage(data);
        return tex;
    }

    /// <summary>
    /// Runs IGetAudio to completion and yields its last value again, so Current ends as the
    /// AudioClip, or null when the request failed.
    /// </summary>
    public IEnumerator IGetVoice(string id)
    {
        IEnumerator col = IGetAudio(id);
        yield return StartCoroutine(col);
        yield return col.Current as AudioClip;
    }
    /// <summary>
    /// Behaves the same as IGetVoice; only the name differs.
    /// </summary>
    public IEnumerator IGetBGM(string id)
    {
        IEnumerator col = IGetAudio(id);
        yield return StartCoroutine(col);
        yield return col.Current as AudioClip;
    }

    /// <summary>
    /// Downloads the id as an MPEG clip. Unlike the image requests, the id is not URL-escaped and
    /// nothing is cached. The request is disposed when the using block ends, after the clip has
    /// been taken out of it.
    /// </summary>
    private IEnumerator IGetAudio(string id)
    {
        AudioClip audioClip = null;

        string url = APIManager.GetBaseURL() + "file.php?" + "id=" + id;
        using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
        {
            yield return uwr.SendWebRequest();

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                audioClip = null;
                Debug.LogError("DownloadTextureError: url = " + url + "\n" + uwr.error);
            }
            else
            {
                audioClip = DownloadHandlerAudioClip.GetContent(uwr);
                audioClip.name = id;
                Debug.Log("Loaded Audio: " + id + "\n" + url);
            }
        }

        yield return audioClip;
    }

    private void SaveData(string name, byte[] data)
    {
        string path = GetPath(name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }
    /// <summary>
    /// Every key maps to &lt;temporaryCachePath&gt;/Images/&lt;key&gt;.png, so a key with slashes
    /// creates subfolders.
    /// </summary>
    private string GetPath(string name)
    {
        return GetCacheDirectoryPath() + "/" + name + ".png";
    }
    public static string GetCacheDirectoryPath()
    {
        return Application.temporaryCachePath + "/" + "Images";
    }

    /// <summary>
    /// Finds the manager by object name, and a newly created instance is given that name so later
    /// calls find it. GameObject.Find only returns active objects.
    /// </summary>
    public static DownloadManager GetManager()
    {
        if (GameObject.Find("DownloadManager") == null)
        {
            DownloadManager dm = Instantiate(
                Resources.Load<GameObject>("Common/Prefabs/Manager/DownloadManager")
                ).GetComponent<DownloadManager>();
            dm.name = "DownloadManager";
            return dm;
        }
        return GameObject.Find("DownloadManager").GetComponent<DownloadManager>();
    }

    /// <summary>
    /// Deletes the whole image cache recursively and does nothing when the folder is absent.
    /// </summary>
    public static void CacheDelete()
    {
        DirectoryInfo dir = new DirectoryInfo(GetCacheDirectoryPath());
        if (dir.Exists) dir.Delete(true);
    }
}
