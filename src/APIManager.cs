/*
 * Wraps server calls in one coroutine that builds a GET or form-POST request against a base URL
 * chosen by zero mode, shows a loading screen while it waits, and turns the response's status
 * field into a modal dialog. The retry and cancel callbacks of the latest request are kept in
 * static fields, so the modal buttons and Retry act on whichever request ran last. The helpers
 * live on a single persistent object named APIManager, which feature APIs and AvatarImageCreator
 * reuse as their host. AvatarImageCreator rebuilds a layered avatar picture under a UI transform,
 * downloading each layer texture and reordering children by layer depth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using Modal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class APIManager : MonoBehaviour
{
  /// <summary>
  /// Static, so every instance shares them and each GetData call overwrites them; the retry and
  /// cancel buttons of any modal run the callbacks of the most recent request.
  /// </summary>
  private static UnityAction RetryAction;
  private static UnityAction CancelAction;

  private GameObject LoadingObject;
  private Tween TweenLoadingImage;

  /// <summary>
  /// Maps the runtime platform to the platform_id query value: 1 for iPhone player, 2 for Android,
  /// 3 for anything else, including the editor and desktop players.
  /// </summary>
  private int GetPlatFormID()
  {
    if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
      return 1;
    }
    if (Application.platform == RuntimePlatform.Android)
    {
      return 2;
    }
    return 3;
  }

  /// <summary>
  /// Returns an empty string when no device ID has been stored.
  /// </summary>
  public static string GetDeviceID()
  {
    return PlayerPrefs.GetString("DEVICE_ID", "");
  }

  /// <summary>
  /// Stores an empty string rather than removing the key, so GetDeviceID afterwards returns the
  /// same empty value as on first launch.
  /// </summary>
  public static void DeleteDeviceID()
  {
    PlayerPrefs.SetString("DEVICE_ID", "");
    Debug.Log("DeleteDeviceID");
  }

  /// <summary>
  /// The host depends on ZeroModeController.isZeroMode at call time; the result ends with a slash,
  /// so request paths such as "topic.php" are appended as they are.
  /// </summary>
  public static string GetBaseURL()
  {
    string domainName = "";
    if (ZeroModeController.isZeroMode == true)
    {
      domainName = "app-beta.game-api.example";
    }
    else
    {
      domainName = "app.game-api.example";
    }
    return "https://" + domainName + "/api/2/";
  }

  /// <summary>
  /// Coroutine whose final yielded value is the response text on success, or null after a transport
  /// error; when the body is not JSON it ends without yielding the text. The retry callback is what
  /// the fatal-error modal and Retry invoke.
  /// </summary>
  public IEnumerator GetData(string url, Dictionary<string, string> parameters, WWWForm form, UnityAction retryAction, UnityAction cancelAction = null)
  {
    RetryAction = retryAction;
    CancelAction = cancelAction;
         
    // Example: url "topic.php" with parameter d=abc on Android gives the base URL plus
    // "topic.php?app_version=<version>&pkg_version=0&platform_id=2&d=abc", with "&t=<step>"
    // inserted before d when the tutorial is playing.
    string fullurl = GetBaseURL() + url;
    fullurl += "?";
    fullurl += "app_version=" + Application.version;
    // Every request carries the app version, a fixed package version of 0 and the platform ID.
    fullurl += "&" + "pkg_version=" + 0;
    fullurl += "&" + "platform_id=" + this.GetPlatFormID();

    if (TutorialManager.IsPlaying == true)
    {
      fullurl += "&" + "t=" + TutorialManager.CurrentStep;
    }

    if (parameters != null)
    {
      // Only values are URL-escaped; keys are appended as given, and a null parameters dictionary
      // adds nothing.
      foreach (KeyValuePair<string, string> pair in parameters)
      {
        fullurl += "&" + pair.Key + "=" + WWW.EscapeURL(pair.Value);
      }
    }

    WWW www;
    // A form turns the request into a POST carrying the form fields; otherwise it is a GET.
    if (form != null)
    {
      www = new WWW(fullurl, form);
    }
    else
    {
      www = new WWW(fullurl);
    }

    Debug.Log("<b><color=red>APIManager.GetData(Start)</color></b>: " + www.url + "\n\nfullURL: " + fullurl + ((form != null) ? "</b>\n\nForm: " + Encoding.UTF8.GetString(form.data) : ""));

    float timestamp = Time.time;

    // Waits one frame before showing the loading screen, which is hidden again as soon as the
    // download finishes or fails.
    yield return null;

    LoadScreenController loadctrl = LoadScreenController.Show();

    // Suspends the coroutine until the WWW request completes.
    yield return www;

    loadctrl.Hide();

    // Transport errors show the network modal, whose button returns to the title scene, and the
    // coroutine ends with null as its last yielded value, which callers check for.
    if (!string.IsNullOrEmpty(www.error))
    {
      Debug.LogError("APIManager.GetData(Error): time=" + (Time.time - timestamp) + ", url=" + fullurl + "\n" + www.error);
      ShowNetworkErrorModal(www.text);
      yield return null;
      yield break;
    }

    Debug.Log("<color=red><b>APIManager.GetData(End)</b></color>: time=" + (Time.time - timestamp).ToString("F6") + "\n" + fullurl + "\n" + www.text);

    ResponseBase json = null;
    try
    {
      // Only status and message are read here; callers parse the same text again into their own
      // response types.
      json = JsonUtility.FromJson<ResponseBase>(www.text);
    }
    catch
    {
      APIManager.ShowNetworkErrorModal(www.text);
      yield break;
    }

    string message = json.message;

    // Statuses 1 to 4 open a modal, while 0, 5 and any other value open none; in every case the
    // text is still yielded below, so callers receive the body even when a modal is shown.
    switch (json.status)
    {
      case 1: //システムエラー
        APIManager.ShowFatalErrorModal(message);
        break;
      case 2: //メンテナンスモード
        APIManager.ShowMaintenanceModal(message);
        break;
      case 3: //バリデーションエラー
        APIManager.ShowValidationErrorModal(message);
        break;
      case 4: //新アップデート
        {
          APIManager.ShowOldVersionModal(message);
          break;
        }

      case 0:
        break;
      case 5:
        break;
    }

    // As the last value yielded, the text is what a caller reads from the enumerator's Current
    // after running it with StartCoroutine.
    yield return www.text;
  }

  /// <summary>
  /// Looks up the host object by name and creates it on first use; DontDestroyOnLoad keeps it, and
  /// every component added to it, alive across scene loads.
  /// </summary>
  public static APIManager GetAPIManager()
  {
    GameObject CommonAPI = GameObject.Find("APIManager");
    if (GameObject.Find("APIManager") == null)
    {
      CommonAPI = new GameObject("APIManager");
      CommonAPI.AddComponent<APIManager>();
      GameObject.DontDestroyOnLoad(CommonAPI);
    }

    return CommonAPI.GetComponent<APIManager>();
  }

  /// <summary>
  /// Two-button modal: the first button runs the stored RetryAction, the second runs CancelAction
  /// only if one was passed to GetData.
  /// </summary>
  public static void ShowFatalErrorModal(string message)
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject;

    gameObject.GetComponent<ModalController>().Initialize(message, "再試行", "キャンセル", delegate() {
      RetryAction();

    }, delegate() {
      if (CancelAction != null)
      {
        CancelAction();
      }
    });
  }

  /// <summary>
  /// The maintenance and outdated-package modals share one prefab and one button that loads the
  /// title scene.
  /// </summary>
  public static void ShowMaintenanceModal(string message)
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;

    gameObject.GetComponent<ModalController>().Initialize(message, "タイトル画面へ", delegate() {
      SceneDirector.ShowTitleScene();

    });
  }

  public static void ShowOldPackageModal(string message)
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;

    gameObject.GetComponent<ModalController>().Initialize(message, "タイトル画面へ", delegate() {
      SceneDirector.ShowTitleScene();

    });
  }

  /// <summary>
  /// Expects the message as "description|target": "Please update|X" shows "Please update" and opens
  /// X when the button is pressed; text after a second '|' is ignored.
  /// </summary>
  public static void ShowOldVersionModal(string message)
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;

    string messageDescription = "";
    string appURL = "";
    // A message without '|' makes parts[1] throw, so no update dialog appears.
    string[] parts = message.Split('|');
    messageDescription = parts[0];
    appURL = parts[1];

    gameObject.GetComponent<ModalController>().Initialize(messageDescription, "アップデート", delegate() {
      Application.OpenURL(appURL);

    });
  }

  /// <summary>
  /// Shows the server's message with a single confirm label and passes no callbacks.
  /// </summary>
  public static void ShowValidationErrorModal(string message)
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;

    gameObject.GetComponent<ModalController>().Initialize(message, "確認", "", null, null);
  }

  /// <summary>
  /// Runs the most recently stored RetryAction after a 3-second delay scheduled through DOTween.
  /// </summary>
  public static void Retry()
  {
    DOVirtual.DelayedCall(3f, delegate {
      RetryAction();
    });
  }

  /// <summary>
  /// Called by feature APIs when the response text fails to parse into their own types; debug
  /// builds append an extra line to the message.
  /// </summary>
  public static void ShowJsonErrorModal()
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;

    ModalController modal = gameObject.GetComponent<ModalController>();

    Debug.LogError("Json Error Occured.");
    string message = "エラーが発生しました。";
    if (Debug.isDebugBuild)
    {
      message += "\n[DEBUG] JSONエラーです。";
    }
    modal.Initialize(message, "確認", delegate { });
  }

  /// <summary>
  /// Logs the raw response text and shows a fixed message whose button returns to the title scene.
  /// </summary>
  public static void ShowNetworkErrorModal(string text)
  {
    APIManager.HideLoadModal();

    GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;

    ModalController modal = gameObject.GetComponent<ModalController>();

    string message = "";

    Debug.LogError("[デバッグ時表示]\n" + text + "\n\n");
    message += "ネットワークエラーが発生しました。ネットワーク状況を確認してもう一度接続を試みてください。";
    modal.Initialize(message, "OK", delegate
    {
      SceneDirector.ShowTitleScene();
    });
  }

  /// <summary>
  /// Adds a NowLoading image under the object named Canvas unless Canvas/LoadImage already exists;
  /// a Canvas object has to exist for the SetParent call.
  /// </summary>
  private void ShowLoadingScreen()
  {
    if (GameObject.Find("Canvas/LoadImage") != null)
    {
      return;
    }

    this.LoadingObject = new GameObject("LoadImage");

    this.LoadingObject.transform.SetParent(GameObject.Find("Canvas").transform);
    this.LoadingObject.transform.localScale = new Vector3(1f, 1f, 1f);

    Image loadImage = this.LoadingObject.AddComponent<Image>();
    loadImage.sprite = Resources.Load<Sprite>("Common/Textures/NowLoading");
    loadImage.SetNativeSize();

    // Alpha 0 leaves the image invisible until something raises its alpha.
    loadImage.color = new Color(1f, 1f, 1f, 0f);
  }

  /// <summary>
  /// Destroys only the image this instance created and holds in LoadingObject.
  /// </summary>
  private void HideLoadingScreen()
  {
    if (LoadingObject != null)
    {
      Destroy(this.LoadingObject);
    }
  }

  /// <summary>
  /// Hides the loading overlay found by the name "Load" before a modal appears; does nothing when
  /// no such object exists.
  /// </summary>
  private static void HideLoadModal()
  {
    if (GameObject.Find("Load") != null)
    {
      GameObject.Find("Load").GetComponent<LoadScreenController>().Hide();
    }
  }

  /// <summary>
  /// Level EXP threshold as a*lv*lv + b*lv + c from HeaderController.me.exp_curve, truncated to
  /// int. Example: a=10, b=5, c=0 and lv=3 give 90 + 15 + 0 = 105.
  /// </summary>
  public static int GetUserEXPBaseByLevel(int lv)
  {
    return (int)(lv * lv * HeaderController.me.exp_curve.exp_curve_a + lv * HeaderController.me.exp_curve.exp_curve_b + HeaderController.me.exp_curve.exp_curve_c);
  }

  public enum ErrorCodes
  {
    ERROR_NONE = 0,
  }

  /// <summary>
  /// Common envelope of responses: status picks the modal in GetData and message is its text.
  /// JsonUtility leaves fields missing from the JSON at their defaults, so a body without status is
  /// handled as 0.
  /// </summary>
  [Serializable]
  public class ResponseBase
  {
    public int status;
    public string message;
  }

  [Serializable]
  public class ResponseBasePlusMe : ResponseBase
  {
    public ResponseBasePlusMeResponse response;
  }

  /// <summary>
  /// Derives from ResponseBasePlusMe, so besides me it also carries status, message and a nested
  /// response.
  /// </summary>
  [Serializable]
  public class ResponseBasePlusMeResponse : ResponseBasePlusMe
  {
    public Me me;
  }

  //メニュー画面の右上ユーザー情報部分
  [Serializable]
  public class Me
  {
    public int level;
    public float ap;
    public int ap_time;
    public int ap_max;
    public float ap_speed;
    public float bp;
    public int bp_max;
    public int bp_time;
    public float bp_speed;
    public int exp;
    public int exp_next;
    public int exp_base;
    public int ticket;
    public int heart;
    public int premium_diamond;
    public int free_diamond;
    public int sp;
    public int fp;
    public int ep;
    public int kp;
    public int support_1;
    public int support_2;
    public int support_3;
    public int support_4;
    public int support_5;
    public int support_6;
    public int avatar_capacity;
    public int diamond;
    public int friend_request_count;
    public int peep_ticket;
    public int peep_diamond;
    /// <summary>
    /// Coefficients read by GetUserEXPBaseByLevel through HeaderController.me.
    /// </summary>
    public EXPCurve exp_curve;
    public int dev_flag;
  }

  [Serializable]
  public class EXPCurve
  {
    public float exp_curve_a;
    public float exp_curve_b;
    public float exp_curve_c;
  }
}

/// <summary>
/// Builds a layered avatar under a UI transform, with one child Image per avatar image across six
/// categories, ordered by each layer's z value. Its coroutines run on the persistent APIManager
/// object.
/// </summary>
public class AvatarImageCreator : MonoBehaviour
{
  /// <summary>
  /// Tags each generated child with the avatar, image and layer it shows; the change check and the
  /// z sort in CreateAvatarsImage read these fields. gameObject is assigned the object the
  /// component sits on.
  /// </summary>
  public class AvatarElement : MonoBehaviour
  {
    public AvatarAPI.Avatar avatar;
    public AvatarAPI.AvatarImage avatarimage;
    public AvatarAPI.AvatarLayer layer;

    public GameObject gameObject;
  }

  /// <summary>
  /// Unity defers Destroy to the end of the frame, so the child list does not change during this
  /// loop.
  /// </summary>
  public void DestroyAvatarsImage(Transform root)
  {
    foreach (Transform t in root)
    {
      Destroy(t.gameObject);
    }
  }

  /// <summary>
  /// Overload with no per-step callback and a scale of (1, 1).
  /// </summary>
  public IEnumerator CreateAvatarsImage(Transform root, AvatarAPI.UserDeck deck, AvatarAPI.UserAvatar[] userAvatars, AvatarAPI.Avatar[] avatars, AvatarAPI.AvatarLayer[] avatarlayers)
  {
    return CreateAvatarsImage(root, deck, userAvatars, avatars, avatarlayers, null, new Vector2(1, 1));
  }

  /// <summary>
  /// The first pass finds which of categories 1 to 6 show a different avatar than the deck; the
  /// second builds new layer images for those categories and removes the old ones once a texture
  /// arrives. Yields one frame per category, child and image to spread the work over frames.
  /// </summary>
  public IEnumerator CreateAvatarsImage(
    Transform root,
    AvatarAPI.UserDeck deck,
    AvatarAPI.UserAvatar[] userAvatars,
    AvatarAPI.Avatar[] avatars,
    AvatarAPI.AvatarLayer[] avatarlayers,
    UnityAction updateAction,
    Vector2 scale
    )
  {
    List<int> changeCategoryIDs = new List<int>();

    // updateAction runs once per category, each in its own frame.
    for (int categoryID = 1; categoryID <= 6; categoryID++)
    {
      if (updateAction != null)
      {
        updateAction();
      }

      //アバターを探して
      AvatarAPI.Avatar avatar = AvatarAPI.GetAPI().GetAvatarByUserAvatarId(deck.GetUserAvatarID(categoryID), userAvatars, avatars);

      bool changed = false;

      if (avatar != null)
      {
        //AvatarImageCreatorに所属するElementからAvatarElementを探す
        int avatarid = -1;
        // Takes the avatar id of the first existing child in this category; -1 when there is none,
        // so any deck avatar counts as a change.
        foreach (Transform t in root)
        {
          AvatarElement element = t.GetComponent<AvatarElement>();    
          if (element != null && element.avatar.avatar_category_id == categoryID)
          {
            avatarid = element.avatar.id;
            break;
          }
        }

        if (avatarid != avatar.id)
        {
          changed = true;
        }
      }
      else
      {
        changed = true;
      }

      // A category whose deck slot resolves to no avatar is skipped although changed is set, so
      // its existing children stay.
      if (avatar == null || !changed)
      {
        yield return null;
        continue;
      }

      changeCategoryIDs.Add(categoryID);

      yield return null;
    }

    for (int categoryID = 1; categoryID <= 6; categoryID++)
    {
      if (!changeCategoryIDs.Contains(categoryID))
      {
        yield return null;
        continue;
      }

      List<AvatarElement> oldAvatars = new List<AvatarElement>();
      // The children are listed before the loop: texture callbacks of earlier categories destroy
      // and reorder them while it waits a frame per child.
      foreach (Transform t in root.Cast<Transform>().ToList())
      {
        AvatarElement element = t != null ? t.GetComponent<AvatarElement>() : null;
        if (element != null && element.avatar.avatar_category_id == categoryID)
        {
          oldAvatars.Add(element);
        }

        yield return null;
      }

      AvatarAPI.Avatar avatar = AvatarAPI.GetAPI().GetAvatarByUserAvatarId(deck.GetUserAvatarID(categoryID), userAvatars, avatars);

      // Each image of the avatar becomes one child named "z,category,name", e.g. layer z 5 in
      // category 2 for avatar "Hat" gives "5,2,Hat".
      for (int imageindex = 0; imageindex < avatar.image.Length; imageindex++)
      {
        AvatarAPI.AvatarImage avatarImage = avatar.image[imageindex];
        AvatarAPI.AvatarLayer layer = GetAvatarLayer(avatarImage.avatar_layer_id, avatarlayers);

        GameObject go = new GameObject(layer.z + "," + categoryID + "," + avatar.name);
        go.transform.SetParent(root.transform.transform);
        go.transform.localScale = new Vector3(1f, 1f, 1f);

        AvatarElement element = go.AddComponent<AvatarElement>();
        element.avatar = avatar;
        element.avatarimage = avatarImage;
        element.layer = layer;
        element.gameObject = go;

        Image image = go.AddComponent<Image>();
        // When all six categories change, as on a first build into an empty root, new images start
        // hidden and transparent so they fade in together at the end.
        if (changeCategoryIDs.Count == 6)
        {
          image.enabled = false;
          image.color = new Color(1f, 1f, 1f, 0f);
        }

        image.preserveAspect = true;

        // Anchored at the horizontal centre and stretched over the parent's full height; the
        // texture callback then sets x, y and width from the layer.
        image.rectTransform.anchorMin = new Vector2(0.5f, 0f);
        image.rectTransform.anchorMax = new Vector2(0.5f, 1f);
        image.rectTransform.offsetMin = new Vector2(0f, 0f);
        image.rectTransform.offsetMax = new Vector2(0f, 0f);


        Vector3 pos = image.GetComponent<RectTransform>().localPosition;
        pos.z = 0f;
        image.GetComponent<RectTransform>().localPosition = pos;

        // The texture loads in its own coroutine; this loop does not wait for it.
        StartCoroutine(DownloadManager.GetManager().IGetTexture(image, "Kisekae", avatarImage.file_id, "", true, delegate (Texture tex)
        {
          // Layer x and y are multiplied by scale component-wise, e.g. (100, 40) with scale (0.5,
          // 0.5) becomes (50, 20); the height stays as set by the anchors.
          image.rectTransform.anchoredPosition = new Vector2(layer.x, layer.y) * scale;
          image.rectTransform.sizeDelta = new Vector2(layer.width, image.rectTransform.sizeDelta.y);

          // Old children of this category are removed only once a new texture has arrived, so the
          // previous look stays until then.
          foreach (AvatarElement e in oldAvatars)
          {
            Destroy(e.gameObject);
          }

          //Zでソート
          for (int i = 0; i < root.transform.childCount; i++)
          {
            int ch = i;
            for (int j = i + 1; j < root.transform.childCount; j++)
            {
              if (root.transform.GetChild(j).GetComponent<AvatarElement>() != null && root.transform.GetChild(ch).GetComponent<AvatarElement>() != null && root.transform.GetChild(j).GetComponent<AvatarElement>().layer.z < root.transform.GetChild(ch).GetComponent<AvatarElement>().layer.z)
              {
                ch = j;
              }
            }
            // Repeatedly moves the smallest remaining z to the front, which leaves children in
            // descending z: z values 3, 1, 2 become 1,3,2 then 2,1,3 then 3,2,1. Unity UI draws
            // later siblings on top, so the lowest z is drawn last. Children without AvatarElement
            // never win a comparison, and children destroyed above still count because Destroy is
            // deferred.
            root.transform.GetChild(ch).transform.SetSiblingIndex(0);
          }
        }));

        yield return null;
      }

      yield return null;
    }

    // Enables the images hidden above and fades their alpha from 0 to 1 over half a second; images
    // of a partial update were never disabled and are left as they are.
    foreach (Transform t in root)
    {
      Image image = t.GetComponent<Image>();
      if (image != null && !image.enabled)
      {
        image.color = new Color(1f, 1f, 1f, 0f);
        image.enabled = true;

        image.DOFade(1f, 0.5f);
      }
    }

    yield return null;
  }

  /// <summary>
  /// layer.id is turned into a string to match the string id carried by the image; logs an error
  /// and returns null when no layer matches.
  /// </summary>
  private static AvatarAPI.AvatarLayer GetAvatarLayer(string id, AvatarAPI.AvatarLayer[] layers)
  {
    foreach (AvatarAPI.AvatarLayer layer in layers)
    {
      if (string.Concat(layer.id) == id)
      {
        return layer;
      }
    }
    Debug.LogError("Unknown AvatarLayer ID");
    return null;
  }

  /// <summary>
  /// Attaches to the persistent APIManager object, so coroutines started on it keep running across
  /// scene loads.
  /// </summary>
  public static AvatarImageCreator GetManager()
  {
    AvatarImageCreator manager = APIManager.GetAPIManager().GetComponent<AvatarImageCreator>();
    if (manager == null)
    {
      manager = APIManager.GetAPIManager().gameObject.AddComponent<AvatarImageCreator>();
    }

    return manager;
  }
}
