/*
 * Builds a tutorial overlay from a Resources prefab: four mask panels surround a hole over a named
 * UI object, a pointer image (KuroImage) bounces at that hole, and an optional message box shows
 * text. Show configures a new instance and records the target names; Start then parents it under
 * the root canvas, looks up the targets and lays out masks and pointer, and Update repeats that
 * layout every frame. OnClick runs the handler that Show installs, which destroys the overlay and
 * then calls the caller's action. With a message and no target name, a full-screen mask is shown
 * instead of a hole.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;


/// <summary>
/// チュートリアル用UI
/// </summary>
public class TutorialView : MonoBehaviour
{
    /// <summary>
    /// DisplayMaskRect resizes Top, Left, Right and Bottom to frame the hole; AllMask replaces all
    /// four when the whole screen is masked.
    /// </summary>
    public GameObject TopMask;  // ゲームオブジェクトのマスク。穴の上のマスク
    public GameObject LeftMask;
    public GameObject RightMask;
    public GameObject BottomMask;
    public GameObject AllMask; // （画面全体）のマスク
    public GameObject KuroImage; // 指示図
    public GameObject MessageBox; // メッセージ枠
    public GameObject Text; // メッセージテキスト
    // マスクがかかるゲームオブジェクトのマージン
    public int MarginTop;
    public int MarginLeft;
    public int MarginRight;
    public int MarginBottom;

    // キー画像の動く設定
    float fingerBaseX;
    float fingerBaseY;
    float fingerTime = 0.0f;

    //黒いやつ
    
    float fingerY = 0.0f;
    float fingerVy = 0.0f;

    UnityEngine.Events.UnityAction _onClick;
    /// <summary>
    /// Targets found by name in Start and re-measured every Update; both stay null when the name is
    /// empty or not found.
    /// </summary>
    GameObject _maskTarget, _kuroTarget;
    Canvas canvas;

    /// <summary>
    /// マスク穴付近のUIの指定（SHIROのみ／KUROのみ／両方）
    /// </summary>
    public const int SHIRO = 1;
    /// <summary>
    /// SHIRO and KURO are bit values; Show checks only the KURO bit of flags.
    /// </summary>
    public const int KURO = 2;

    /// <summary>
    /// flags に渡す表示の種類
    /// </summary>
    public static class ShowType
    {
        /// <summary>
        /// Value 3 sets both bits, the same as Show's default flags.
        /// </summary>
        public const int Background = SHIRO + KURO;
    }

    public static class TutorialTextType
    {
        /// <summary>
        /// NoText is 2 (KURO only) and GoNext is 3; passed as flags, only their KURO bit is read.
        /// </summary>
        public const int NoText = KURO;
        public const int GoNext = SHIRO + KURO;
    }

    public string MaskName, KuroName;
    
    /// <summary>
    /// Added in Start to the message box's world position, so they are in world units rather than
    /// canvas units.
    /// </summary>
    public float MessageBoxY; // y座標をずらす
    public float MessageBoxX; // x座標をずらす

    /// <summary>
    /// Each of these properties calls GetComponent on every access.
    /// </summary>
    RectTransform topMaskRect { get { return TopMask.GetComponent<RectTransform>(); } }
    RectTransform leftMaskRect { get { return LeftMask.GetComponent<RectTransform>(); } }
    RectTransform rightMaskRect { get { return RightMask.GetComponent<RectTransform>(); } }
    RectTransform bottomMaskRect { get { return BottomMask.GetComponent<RectTransform>(); } }

    /// <summary>
    /// 画面表示
    /// </summary>
    /// <param name="gameObjectName">マスクを抜くゲームオブジェクトの名前。""の場合は全画面]</param>
    /// <param name="message">メッセージ</param>
    /// <param name="onClick">マスク部でクリックされたときに呼び出されるメソッド</param>
    /// <param name="mt">マスク抜きゲームオブジェクトからのマージン</param>
    /// <param name="mr">マスク抜きゲームオブジェクトからのマージン</param>
    /// <param name="mb">マスク抜きゲームオブジェクトからのマージン</param>
    /// <param name="ml">マスク抜きゲームオブジェクトからのマージン</param>
    public static void Show(string gameObjectName, string message = "", UnityAction onClick = null, int mt = 0, int mr = 0, int mb = 0, int ml = 0, int flags = SHIRO + KURO, float msgY = 0, string rootName = "Canvas", float positionX = 0, string canvasname = null, UnityAction onNext = null)
    {
        // A non-null canvasname overrides rootName, and a non-null onNext overrides onClick.
        rootName = canvasname ?? rootName;
        onClick = onNext ?? onClick;
        var g = Instantiate(Resources.Load ("Common/Prefabs/TutorialView")) as GameObject;
        var t = g.GetComponent<TutorialView> ();
        
        // RootName is static and shared by all instances; this instance's Start reads it later, so
        // a second Show before that Start overwrites it for both.
        RootName = rootName;

        t.MarginTop = mt;
        t.MarginRight = mr;
        t.MarginBottom = mb;
        t.MarginLeft = ml;
        
        t.MessageBoxY = msgY;
        t.MessageBoxX = positionX;

        // For example, flags 1 hides the pointer while 2 or 3 shows it.
        t.KuroImage.SetActive ((flags & KURO) != 0);//kuroimageを表示するかどうか
        // The handler destroys the overlay before calling onClick, so a callback that calls Show
        // again gets a fresh instance.
        t.SetClick (() => {
            Destroy (g);
            if (onClick != null) {
                onClick ();
            }
        });
        // An empty message hides the box; a message with an empty target name switches to the
        // full-screen mask.
        if (message!="") {
            t.ShowMessage (message);
            if (gameObjectName == "") {
                t.DisplayAll ();
            }
        } else {
            t.HideMessage ();
        }
        
        // An empty name with the pointer enabled anchors the pointer to KuroImageAnchor and makes
        // no hole; an empty name without it leaves both names unchanged.
        if (gameObjectName == "" && (flags & KURO) != 0) {
            t.KuroName = "KuroImageAnchor";
            t.MaskName = "";
        } else if (gameObjectName != ""){
            // A named target gets both the hole and the pointer.
            t.MaskName = t.KuroName = gameObjectName;
        }
    }

    void Start ()
    {
        // A GameObject named RootName must exist when Start runs and must have a Canvas, which
        // GameObjectRect reads.
        var c = GameObject.Find (RootName);
        canvas = c.GetComponent<Canvas> ();
        transform.SetParent (c.transform);
        // SetParent keeps world scale by default, which can alter localScale, so it is reset to 1;
        // zero offsets make the rect match its anchors.
        transform.localScale = new Vector3 (1, 1, 1);
        var rect = GetComponent<RectTransform> ();

        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        DisplayMaskName (MaskName);
        DisplayKuroName (KuroName);
        
        var pos = MessageBox.GetComponent<RectTransform>().position;
        pos.y +=  MessageBoxY;
        pos.x += MessageBoxX;
        MessageBox.GetComponent<RectTransform>().position = pos;

        // Restarts the bounce from rest.
        fingerY = fingerVy = 0.0f;
    }

    void Update ()
    {
        // Measuring the targets every frame lets the hole and pointer follow a target that moves
        // or animates.
        if (_maskTarget != null) {
            DisplayMaskGameObject(_maskTarget);
        }
        if (_kuroTarget != null) {
            DisplayKuroGameObject(_kuroTarget);
        }
    }

    /// <summary>
    /// Running the bounce in FixedUpdate ties its speed to the fixed timestep instead of the frame
    /// rate.
    /// </summary>
    private void FixedUpdate()
    {
        updateFinger();
    }

    void updateFinger()
    {
        // Each step adds the velocity, then 0.5 of gravity; after passing 50 the kick of -12
        // carries fingerY down by about 150 over 24 steps, to roughly -100 before it falls back.
        fingerY += fingerVy;
        fingerVy += 0.5f;

        if (fingerY > 50.0f)
        {
            // Sinking past 50 kicks the pointer back up with velocity -12, so the bounce repeats
            // indefinitely.
            fingerVy = -12.0f;
        }

        // Negative fingerY lifts the pointer above its base, since y is subtracted; positive
        // fingerY keeps it at the base and squashes it instead.
        float y = (fingerY > 0) ? 0.0f : fingerY;
        float sy = 1.0f;
        if (fingerY > 0.0f)
        {
            sy += fingerY * 0.005f;
        }

        RectTransform tr = KuroImage.GetComponent<RectTransform>();

        tr.anchoredPosition = new Vector2(fingerBaseX, fingerBaseY - y);

        // Example: fingerY 40 gives sy 1.2 and a scale of (0.24, about 0.167, 0.2); the x times y
        // product stays 0.04, so the pointer flattens without changing area.
        tr.transform.localScale = new Vector3(0.2f * sy, 0.2f * (1.0f/sy), 0.2f );
        
    }

    public void SetClick (UnityAction onClick)
    {
        _onClick = onClick;
    }

    /// <summary>
    /// Static, so shared by every instance; Show sets it before Start reads it.
    /// </summary>
    static string RootName = "Canvas" ;

    public void DisplayMaskName (string name) {
        // An empty name skips the lookup; GameObject.Find returns only active objects, and a
        // missing target is logged and leaves _maskTarget null.
        if (name == "") {return ;}
        _maskTarget = GameObject.Find (name);
        if (_maskTarget != null) {
            DisplayMaskGameObject (_maskTarget);
        } else {
            Debug.LogError ("TutorialView/Not Found:" + name);
        }
    }
    /// <summary>
    /// マスク（穴）を作りたいUIがある場合にゲームオブジェクトを指定する
    /// </summary>
    public void DisplayMaskGameObject (GameObject go)
    {
        DisplayMaskRect (GameObjectRect (go));
    }

    /// <summary>
    /// オブジェクトの大きさを使ってマスクを表示
    /// </summary>
    public void DisplayMaskRect (Rect r)
    {
        // Works in the overlay's size s, with r measured from its top-left corner as
        // GameObjectRect returns it. Example: s (1080,1920), r (100,200,300,100), all margins 10:
        // left 90, top 190, width 320, height 120, giving masks top 1080x190, left 90x120, right
        // 670x120 and bottom 1080x1610.
        Vector2 s = GetComponent<RectTransform>().rect.size;
        float left = r.xMin - MarginLeft;
        float top = r.yMin - MarginTop;
        float width = r.width + MarginLeft + MarginRight;
        float height = r.height + MarginTop + MarginBottom;

        topMaskRect.sizeDelta = new Vector2(s.x, top);

        leftMaskRect.offsetMax = new Vector2(0, -top);
        leftMaskRect.sizeDelta = new Vector2(left, height);

        rightMaskRect.offsetMax = new Vector2(0, -top);
        rightMaskRect.sizeDelta = new Vector2(s.x - width - left, height);

        bottomMaskRect.offsetMin = new Vector2(0, 0);
        bottomMaskRect.sizeDelta = new Vector2(s.x, s.y - top -  height);

        TopMask.SetActive (true);
        LeftMask.SetActive (true);
        RightMask.SetActive (true);
        BottomMask.SetActive (true);
        // The framed hole and the full-screen mask exclude each other; DisplayAll does the
        // reverse.
        AllMask.SetActive (false);

    }

    /// <summary>
    /// 指示図表示を行うゲームオブジェクトの名前（穴の指定するやつも同時に行われる）
    /// </summary>
    public void DisplayKuroName (string name) {
        // Same lookup as DisplayMaskName; Show passes the same name to both unless the pointer
        // goes to KuroImageAnchor.
        if (name == "") {return ;}
        _kuroTarget = GameObject.Find (name);
        if (_kuroTarget != null) {
            DisplayKuroGameObject (_kuroTarget);
        } else {
            Debug.LogError ("TutorialView/Not Found:" + name);
        }
    }

    /// <summary>
    /// Converts the target to overlay units with the origin at top-left and y growing downward: the
    /// screen position is scaled by overlay size over camera pixel size, then the pivot offset is
    /// removed. Example (overlay mode): overlay and camera both 1080x1920, target at screen
    /// (540,960) with pivot (0.5,0.5) and size 200x100 gives x 540-100 = 440, y 960-100+50 = 910,
    /// so Rect(440,910,200,100).
    /// </summary>
    public Rect GameObjectRect (GameObject go)
    {
        if (go != null) {
            Rect r = GetComponent<RectTransform> ().rect;
            Vector2 s = r.size;
            RectTransform t = go.GetComponent<RectTransform> ();
            Vector3 pos = t.transform.position;
            try {
                // On an overlay canvas, world position equals screen pixels and is used directly;
                // a camera canvas first projects through canvas.worldCamera.
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) {
                    float x = s.x * (pos.x / Camera.main.scaledPixelWidth) -
                              t.pivot.x * t.rect.width;
                    float y = s.y * (1.0f - (pos.y / Camera.main.scaledPixelHeight)) -
                              t.rect.height + t.pivot.y * t.rect.height;
                    return new Rect(x, y, t.rect.width, t.rect.height);
                } else if (canvas.renderMode == RenderMode.ScreenSpaceCamera) {
                    Vector2 screenpos = RectTransformUtility.WorldToScreenPoint (canvas.worldCamera, pos);
                    float x = s.x * (screenpos.x / Camera.main.scaledPixelWidth) -
                              t.pivot.x * t.rect.width;
                    float y = s.y * (1.0f - (screenpos.y / Camera.main.scaledPixelHeight)) -
                              t.rect.height + t.pivot.y * t.rect.height;
                    return new Rect(x, y, t.rect.width, t.rect.height);
                }
            } catch (System.Exception){}
        }
        // A null target, a world-space canvas or any exception, such as Camera.main being null,
        // yields a zero rect at the top-left corner.
        return new Rect(new Vector2(0f, 0f), new Vector2(0f, 0f));
    }

    public void DisplayKuroGameObject (GameObject go)
    {
        DisplayKuro (GameObjectRect (go));
    }

    /// <summary>
    /// オブジェクトの大きさを使って指示図を表示
    /// </summary>
    public void DisplayKuro (Rect r)
    {
        float left = r.xMin - MarginLeft;
        float top = r.yMin - MarginTop;
        float width = r.width + MarginLeft + MarginRight;
        float height = r.height + MarginTop + MarginBottom;

        // The pointer centres on the widened rect horizontally and rests at its top edge, negated
        // for anchored y: with the example in DisplayMaskRect, base (250, -190).
        fingerBaseX = left + width / 2.0f;
        fingerBaseY = -top;

        KuroImage.SetActive (true);
    }

    /// <summary>
    /// With an empty MaskName, Start leaves this state alone, because DisplayMaskName returns
    /// early.
    /// </summary>
    public void DisplayAll ()
    {
        TopMask.SetActive (false);
        LeftMask.SetActive (false);
        RightMask.SetActive (false);
        BottomMask.SetActive (false);
        AllMask.SetActive (true);
    }
    /// <summary>
    /// メッセージを表示
    /// </summary>
    /// <param name="str">表示するメッセージの文字列</param>
    public void ShowMessage(string str) {
        // Text must carry a UI Text component.
        Text.GetComponent<Text> ().text = str;
        MessageBox.SetActive (true);
    }

    public void HideMessage() {
        Text.GetComponent<Text> ().text = "";
        MessageBox.SetActive (false);
    }


    /// <summary>
    /// Does nothing until SetClick has been called; Show always sets a handler that destroys the
    /// overlay.
    /// </summary>
    public void OnClick ()
    {
        if (_onClick != null) {
            _onClick ();
        }
    }
}
