/*
 * Downloads story images and MP3 audio by name from one server endpoint and keeps the results in
 * dictionaries for later lookup. Callers queue names through RequireImage and RequireAudio, or
 * through Prefetch, which reads them from script command parameters. Update then starts one
 * download coroutine at a time and drains every pending image before any audio, while each
 * coroutine updates the load screen's progress. IsReady reports when nothing is queued or in
 * flight, and after that GetTexture and GetAudio return the stored assets.
 */
using Norvivel.AnimaScript;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TenCount.Story
{

    public class FileLoader : MonoBehaviour
    {
        public Queue<string> _requireTextures;
        public Queue<string> _requireAudios;

        /// <summary>
        /// Finished downloads keyed by name. A failed download is stored as null, so its key still
        /// counts as handled.
        /// </summary>
        public Dictionary<string, Texture2D> _textures;
        public Dictionary<string, AudioClip> _audios;

        bool _isLoading;

        static string BaseURL = APIManager.GetBaseURL() + "file.php";

        /// <summary>
        /// Largest number of outstanding downloads seen so far, used as the load screen's maximum;
        /// this class only ever raises it.
        /// </summary>
        public int maxRequireCount;

        FileLoader()
        {
            _requireTextures = new Queue<string>();
            _requireAudios = new Queue<string>();

            _textures = new Dictionary<string, Texture2D>();
            _audios = new Dictionary<string, AudioClip>();

            _isLoading = false;
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Only one download runs at a time. Images are dequeued first, and audio starts only
            // once the image queue is empty.
            if (!_isLoading)
            {
                if (_requireTextures.Count > 0)
                {
                    StartCoroutine(LoadImage(_requireTextures.Dequeue()));
                }
                else if (_requireAudios.Count > 0)
                {
                    StartCoroutine(LoadAudio(_requireAudios.Dequeue()));
                }
            }
        }

        IEnumerator LoadImage(string name)
        {
            // StartCoroutine runs this body up to its first yield at once, so the flag is already
            // set when Update next runs and no second download starts.
            _isLoading = true;

            // Counts the item just dequeued plus everything still queued. For example, with 2
            // images and 2 clips left after this dequeue, 2 + 2 + 1 = 5; taking the max keeps the
            // total from shrinking as the queues drain.
            maxRequireCount = Mathf.Max(maxRequireCount, _requireTextures.Count + _requireAudios.Count + 1);
            if (StoryManager.loadScreen != null)
                StoryManager.loadScreen.SetMaxProgress(maxRequireCount);

            string url = BaseURL + "?name=" + WWW.EscapeURL(name);
            using (var uwr = UnityWebRequestTexture.GetTexture(url, true))
            {
                yield return uwr.SendWebRequest();

                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    // Stores null rather than skipping the name, so RequireImage will not queue it
                    // again and progress still advances.
                    _textures[name] = null;
                    Debug.Log(uwr.error);
                }
                else
                {
                    _textures[name] = DownloadHandlerTexture.GetContent(uwr);
                    Debug.Log("Loaded Image: " + name + "\n" + url);
                }

                // Progress advances once per finished request, success or failure, which matches
                // one unit of maxRequireCount.
                if (StoryManager.loadScreen != null)
                    StoryManager.loadScreen.AddProgress();

            }
            _isLoading = false;

            yield return null;
        }


        public IEnumerator LoadAudio(string name)
        {
            _isLoading = true;

            maxRequireCount = Mathf.Max(maxRequireCount, _requireTextures.Count + _requireAudios.Count + 1);
            if (StoryManager.loadScreen != null)
                StoryManager.loadScreen.SetMaxProgress(maxRequireCount);

            string url = BaseURL + "?name=" + WWW.EscapeURL(name);
            AudioClip clip = null;
            // The response is decoded as MPEG audio whatever the name's extension.
            using (var uwr = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
            {
                yield return uwr.SendWebRequest();

                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    _audios[name] = null;
                    Debug.Log(uwr.error);
                }
                else
                {
                    clip = DownloadHandlerAudioClip.GetContent(uwr);
                    _audios[name] = clip;
                    Debug.Log("Loaded Audio: " + name + "\n" + url);
                }

                if (StoryManager.loadScreen != null)
                    StoryManager.loadScreen.AddProgress();
            }

            _isLoading = false;

            yield return clip;
        }

        public void Prefetch(Context context)
        {
            var commands = context.CommandBlock("");
            // One command may queue both an image from its storage parameter and an audio clip
            // from its clip parameter.
            foreach (var command in commands)
            {
                if (command.HasParameter("storage"))
                {
                    var param = command.GetParameter("storage");
                    string file = param.Evaluate<string>(null);
                    Debug.Log("RequireImage: " + file);
                    RequireImage(file);
                }

                if (command.HasParameter("clip"))
                {
                    var param = command.GetParameter("clip");
                    string file = param.Evaluate<string>(null);
                    Debug.Log("RequireAudio: " + file);
                    RequireAudio(file);
                }
            }
        }

        public void RequireImage(string name)
        {
            Debug.Log("RequireImage1:" + name);
            Debug.Log(_requireTextures);
            // Skips null names and names that are already pending or already stored, including
            // names stored as null after a failed download.
            if (name != null && !_requireTextures.Contains(name) && !_textures.ContainsKey(name))
            {
                Debug.Log("RequireImage2:" + name);
                _requireTextures.Enqueue(name);
                Debug.Log("RequireImage3:" + name);
            }
        }

        public void RequireAudio(string name)
        {
            Debug.Log("RequireAudio1:" + name);
            Debug.Log(_requireAudios);
            if (name != null && !_requireAudios.Contains(name) && !_audios.ContainsKey(name))
            {
                Debug.Log("RequireAudio2:" + name);
                _requireAudios.Enqueue(name);
                Debug.Log("RequireAudio3:" + name);
            }
        }

        public bool IsReady()
        {
            // The in-flight check matters because a running coroutine has already removed its name
            // from the queue while it downloads.
            if (_requireTextures.Count == 0 && _requireAudios.Count == 0 && !_isLoading)
                return true;
            else
                return false;
        }

        public Texture2D GetTexture(string name)
        {
            // Returns null both for a name that was never loaded and for one whose download
            // failed.
            if (_textures.ContainsKey(name))
            {
                return _textures[name];
            }
            else
            {
                return null;
            }
        }

        public AudioClip GetAudio(string name)
        {
            if (_audios.ContainsKey(name))
            {
                return _audios[name];
            }
            else
            {
                return null;
            }
        }
    }
}
