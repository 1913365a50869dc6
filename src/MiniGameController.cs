/*
 * Runs one timed round of a minigame scene. IStart downloads the background, character, block and
 * voice assets, builds the scene and lays a grid of small cube cells over each character's mask.
 * StartStaging then moves the camera in, and GameStart begins play. While the static isGameActive
 * flag is set, Update turns drags and keys into a camera centre. FixedUpdate advances the
 * countdown, the HUD and a three-state loop: it picks a dialogue pair, plays its two lines and
 * scores the view between them. When time runs out, TimeUp freezes play and IGameEnd sends the
 * totals and animates the result modal.
 */
using DG.Tweening;
using Modal;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using UnityStandardAssets.ImageEffects;

public class MiniGameController : MonoBehaviour
{
    /// <summary>
    /// When true, GetFr tints each mask cell green or red by visibility. UpdateDebugInfo sets it
    /// each step, but only in the macOS editor, so elsewhere it stays false.
    /// </summary>
    private bool isShowCollider;
    [SerializeField] private SpriteRenderer blackarea;
    /// <summary>
    /// Mask renderers of the spawned characters, one per character. InitializeObjects replaces the
    /// serialized array, and each mask's parent carries the MiniGameCharacterController.
    /// </summary>
    [SerializeField] private SpriteRenderer[] targetImages;
    [SerializeField] private MenuWindowController menuctrl;
    [SerializeField] private GameObject maskColliderObj = null;
    /// <summary>
    /// Added at runtime in IStart to maskColliderObj, not taken from the scene.
    /// </summary>
    private CircleCollider2D maskCollider = null;
    private MiniGameMaskAreaController maskctrl;
    [SerializeField] private Material debugColliderMaterial;
    /// <summary>
    /// Allowed range of the camera's z position. Zoom input is clamped to it, and the staging move
    /// targets its midpoint, -22.5. GetFs derives the focus score from its 35-unit width.
    /// </summary>
    float CameraPosMin = -40f;
    float CameraPosMax = -5f;

    /// <summary>
    /// targetLayer is the layer the cell builder raycasts against to find each mask's polygon
    /// collider.
    /// </summary>
    public LayerMask targetLayer, maskLayer, objectLayer;
    /// <summary>
    /// Side of each visibility cell. A mask 1.3 by 0.7 units in size yields (int)6.5 = 6 columns
    /// and (int)3.5 = 3 rows, 18 cells before trimming.
    /// </summary>
    Vector3 colCellSize = new Vector3(0.2f, 0.2f, 1);

    [SerializeField] private Image TimeGaugeFill;
    private _2dxFX_GrayScale TimeGaugeFillGrayScale;

    [SerializeField] private GameObject PrefabScoreEffect;
    [SerializeField] private GameObject PrefabBox;
    [SerializeField] private GameObject BoxShineEffect;

    [SerializeField] private RectTransform StageNameRect;

    [SerializeField] private RectTransform RemainTimeRect;

    [SerializeField] private RectTransform ScoreRect;

    [SerializeField] private Text RecText;

    [SerializeField] private Transform Background;
    [SerializeField] private Transform Objects;
    [SerializeField] private Transform Characters;
    /// <summary>
    /// Scale from data coordinates to local positions: a character at data x = 1.5 is placed at 6.
    /// </summary>
    private float posscale = 4;

    /// <summary>
    /// Static flag that gates input, GameUpdate, the round loop and every BlockController. The menu
    /// and help buttons clear it to pause, and TimeUp leaves it false.
    /// </summary>
    public static bool isGameActive;
    public Canvas canvas;

    public Camera objectcam;

    /// <summary>
    /// Camera target set by drag and keys. GameUpdate clamps its y to 0..20 and leaves x unbounded.
    /// </summary>
    Vector2 CameraCenterPosition;
    /// <summary>
    /// Drifting offset animated by SetCameraAnimation; GameUpdate scales it by fov_speed and adds
    /// it to the centre.
    /// </summary>
    Vector2 shake_dpos;
    float CameraSize;
    /// <summary>
    /// The running drift tween. Each drift tween chains the next one, and TimeUp pauses the current
    /// one.
    /// </summary>
    Tween CameraAnimation;

    public Sprite[] image_fukidashi;
    public Image image_timergauge;

    /// <summary>
    /// Remaining seconds. They count down only while IsTimerStop is false, and EndGameState3 ends
    /// the game once they reach zero.
    /// </summary>
    float GameTime = 0f;
    /// <summary>
    /// Elapsed play seconds, shown as mm:ss in RecText and used to fill the gauge.
    /// </summary>
    float GameTimeCountUp = 0f;
    /// <summary>
    /// Totals sent to the end API: points added in JudgeValue and boxes counted in GetBox.
    /// </summary>
    int getFPCount = 0, getBoxCount = 0;

    /// <summary>
    /// Per-physics-step multiplier for character and block speeds: a speed of 20 moves 0.02 units
    /// each step.
    /// </summary>
    public static float speedscale = 0.001f;
    public static bool isApproachToObject = false;

    /// <summary>
    /// Debug text listing the bounds and pixels-per-unit of each downloaded sprite, shown in debug
    /// view 4.
    /// </summary>
    string spriteData = "";

    public Sprite testSprite;

    [SerializeField] private Image zoomImage;
    [SerializeField] private Image outsideImage;
    [SerializeField] private Image ImageTargetDirection;
    [SerializeField] Image finder;
    float maskStartPositionY;
    float tmpMaskSize;

    /// <summary>
    /// GameUpdate recomputes Fr once per this many seconds; JudgeValue and debug view 0 also
    /// refresh it.
    /// </summary>
    float frupdatetime = 1.0f;
    /// <summary>
    /// Fraction of visible mask cells, from 0 to 1, compared with CameraWarningDr to drive both
    /// warnings.
    /// </summary>
    float Fr;

    /// <summary>
    /// Seconds without any touch during play. A touch resets it, and it does not grow while the
    /// timer is stopped.
    /// </summary>
    public static float noTouchTime = 0;

    [Header("BGM")] [SerializeField] public AudioClip bgm;
    [Header("SE")] [SerializeField] public AudioClip se_ready;
    [SerializeField] public AudioClip se_go;
    [SerializeField] public AudioClip se_getpoint_Good;
    [SerializeField] public AudioClip se_getpoint_Excellent;
    [SerializeField] public AudioClip se_areaout;
    [SerializeField] public AudioClip se_endgame;
    [SerializeField] public AudioClip se_resultnum;
    [SerializeField] public AudioClip se_showresult;
    [SerializeField] public AudioClip se_getitem;

    /// <summary>
    /// Voice clips keyed by voice id. IStart fills one entry per distinct id, and ReadSerif reads
    /// it by the line's voice id.
    /// </summary>
    public Dictionary<string, AudioClip> voiceclips;

    /// <summary>
    /// Position in the background list. ChangeBackground clamps it to the last entry, so it stays a
    /// valid index.
    /// </summary>
    [Space(10)]
    private int BackgroundIndex = 0;
    /// <summary>
    /// Seconds the current background has been shown. EndGameState3 changes background only once
    /// this exceeds BackgroundMinTime.
    /// </summary>
    private float BackgroundShowingTime = 0f;
    /// <summary>
    /// The current background's time value, copied in ChangeBackground.
    /// </summary>
    private float BackgroundMinTime = 0f;
    /// <summary>
    /// Static result of the last GetFr: true when the visible fraction reaches success_cond.
    /// </summary>
    public static bool isFound = false;

    /// <summary>
    /// Open and close duration of the speech bubble. ShowFukidashi also uses it to shorten the
    /// close delay.
    /// </summary>
    float animTime = 0.1f;

    /// <summary>
    /// Blur effect on the object camera, fetched in StartStaging. SetBlur and UpdateUIs both need
    /// it assigned.
    /// </summary>
    private BlurOptimized blur;
    /// <summary>
    /// Anchored positions the gauge and title return to in GameStart, after StartStaging parks them
    /// off screen.
    /// </summary>
    private Vector2 defaultAncPosGauge;
    private Vector2 defaultAncPosTitle;
    private Vector2 defaultAncPosScore;

    public PostProcessVolume ppvol_GrayScale;
    public PostProcessVolume ppvol_Blackout;

    /// <summary>
    /// Dialogue pair chosen in StartGameState1. Its two lines are read in states 2 and 3, and
    /// JudgeValue pays its reward.
    /// </summary>
    public MiniGameDataController.Serif serif;

    /// <summary>
    /// Attribute id of the character whose speech bubble is drawn unmirrored.
    /// </summary>
    int rightCharaAttributeID = 0;

    public List<TextAndImageTabModal.ModalContent> howtocontent;

    /// <summary>
    /// Set at the end of StartStaging; FixedUpdate does nothing until then.
    /// </summary>
    private bool isReady = false;
    /// <summary>
    /// Debug view selector cycled by ShowDebugInfo. -1, 5 and 6 fall to the empty view.
    /// </summary>
    int currentViewIndex = -1;

    Tween TweenJudge;
    /// <summary>
    /// Round state: 1 waits before the first line, 2 waits after it, and 3 waits after the judged
    /// second line.
    /// </summary>
    public int gameState;
    /// <summary>
    /// Length of the current state's wait. FixedUpdate compares timer with it, and inside
    /// FixedUpdate Time.deltaTime is the fixed step.
    /// </summary>
    public float nextstepTime;
    public float timer;
    /// <summary>
    /// True during a blackout background change. IsTimerStop returns it, which freezes the
    /// countdown and the character face and action tweens.
    /// </summary>
    private bool isChangingBackground;

    /// <summary>
    /// Threshold on Fr. Below half of the cells visible, the outside warning blinks; above it, the
    /// blur warning may show.
    /// </summary>
    const float CameraWarningDr = 0.5f;

    /// <summary>
    /// Masks the scene at once and leaves the multi-frame loading to IStart.
    /// </summary>
    void Start()
    {
        SceneDirector.Mask();

        StartCoroutine(IStart());
    }

    /// <summary>
    /// Loads everything the round needs in sequence, one download at a time, and advances the load
    /// screen after items finish. It then builds the scene and hands over to StartStaging, either
    /// directly or after the first-run how-to modal.
    /// </summary>
    private IEnumerator IStart()
    {
        // Without a start result that carries a session, nothing can load, so it switches to the
        // ready scene in debug mode instead.
        if (MiniGameDataController.result_PeepStart == null || string.IsNullOrEmpty(MiniGameDataController.result_PeepStart.response.session))
        {
            MiniGameReadyController.isDebugMode = true;
            SceneDirector.ShowMiniGameReadyScene();
            yield break;
        }
        System.GC.Collect();

        int serifDataAllLen = 0;
        foreach (MiniGameDataController.Serif data in MiniGameDataController.result_PeepStart.response.peep.serif)
        {
            // Packs each serif's two sets of flat line fields into a two-entry data array. States
            // 2 and 3 read entries 0 and 1.
            data.data = new MiniGameDataController.SerifData[]
            {
                new MiniGameDataController.SerifData(data.serif1_avatar_attribute_id, data.serif1_text, data.serif1_emotion, data.serif1_voice_file_id),
                new MiniGameDataController.SerifData(data.serif2_avatar_attribute_id, data.serif2_text, data.serif2_emotion, data.serif2_voice_file_id)
            };
        }
        // Counts every line across all serifs. The total is added to loadMax twice, and the voice
        // loop advances progress once per line.
        foreach (MiniGameDataController.Serif data in MiniGameDataController.result_PeepStart.response.peep.serif)
        {
            serifDataAllLen += data.data.Length;
        }

        // Total step count handed to the load screen; each download loop calls AddProgress as it
        // finishes an item.
        int loadMax = 0;
        loadMax += MiniGameDataController.result_PeepStart.response.peep.bg.Length;
        loadMax += MiniGameDataController.peep.chara.Length;
        loadMax += serifDataAllLen;
        loadMax += MiniGameDataController.result_PeepStart.response.peep.block.Length;
        loadMax += serifDataAllLen;// voice files

        LoadScreenController load = LoadScreenController.Show(loadMax);

        // Download Backgrounds
        foreach (MiniGameDataController.BG bg in MiniGameDataController.result_PeepStart.response.peep.bg)
        {
            DownloadManager.GetManager().IGetTexture(finder, "MinigameBackground", bg.file_id.ToString(), "");
            var e = DownloadManager.GetManager().IGetSprite("MinigameBackground", bg.file_id.ToString(), "", null, true);
            // Runs the download coroutine to its end, then reads the last value it yielded from
            // Current as the sprite.
            yield return StartCoroutine(e);
            Sprite sprite = (Sprite)e.Current;
            bg.sprite = sprite;
            spriteData += sprite.name + "(BG): bounds=" + sprite.bounds + ", size=" + sprite.bounds.size + "ppu=" + sprite.pixelsPerUnit + "\n";
            load.AddProgress();
            yield return null;
        }

        // Download Characters
        foreach (MiniGameDataController.Chara chara in MiniGameDataController.peep.chara)
        {
            // Five slots, but only 1 to 4 are filled below, so a serif_face of 1 to 4 is used
            // directly as the index and slot 0 stays null.
            chara.spriteEmotions = new Sprite[5];
            var spriterB = DownloadManager.GetManager().IGetSprite("MinigameCharacter", "" + chara.file_id_base, "", null, false);
            yield return StartCoroutine(spriterB);
            chara.spriteBase = (Sprite)spriterB.Current;
            spriteData += chara.spriteBase.name + "(CB): bounds=" + chara.spriteBase.bounds + ", size=" + chara.spriteBase.bounds.size + ", ppu=" + chara.spriteBase.pixelsPerUnit + "\n";
            var spriterM = DownloadManager.GetManager().IGetSprite("MinigameCharacter", "" + chara.file_id_mask, "", null, false);
            yield return StartCoroutine(spriterM);
            chara.spriteMask = (Sprite)spriterM.Current;
            spriteData += chara.spriteMask.name + "(CM): bounds=" + chara.spriteMask.bounds + ", size=" + chara.spriteMask.bounds.size + ", ppu=" + chara.spriteMask.pixelsPerUnit + "\n";
            load.AddProgress();
            yield return null;
        }

        // With two characters, the one with the larger x is treated as the right-hand one, and
        // chara[0] wins on equal x. With any other count, the first character is used.
        if (MiniGameDataController.peep.chara.Length == 2)
        {
            if (MiniGameDataController.peep.chara[0].x < MiniGameDataController.peep.chara[1].x) { rightCharaAttributeID = MiniGameDataController.peep.chara[1].avatar_attribute_id; }
            else { rightCharaAttributeID = MiniGameDataController.peep.chara[0].avatar_attribute_id; }
        }
        else
        {
            rightCharaAttributeID = MiniGameDataController.peep.chara[0].avatar_attribute_id;
        }
        Debug.Log("RightAvatar" + rightCharaAttributeID);

        foreach (MiniGameDataController.Chara chara in MiniGameDataController.peep.chara)
        {
            // Fetches the four emotion sprites in order, choosing file_id_emotion_i for i = 1..4
            // and storing each at index i.
            for (int i = 1; i <= 4; i++)
            {
                var span = DownloadManager.GetManager().IGetSprite("MinigameCharacter", new[] { chara.file_id_emotion_1, chara.file_id_emotion_2, chara.file_id_emotion_3, chara.file_id_emotion_4 }[i - 1], "", null, false);
                yield return StartCoroutine(span);
                chara.spriteEmotions[i] = (Sprite)span.Current;
            }
            load.AddProgress();
            yield return null;
        }

        // Download Blocks
        foreach (MiniGameDataController.Block block in MiniGameDataController.result_PeepStart.response.peep.block)
        {
            var blocksp = DownloadManager.GetManager().IGetSprite("MinigameBlock", block.file_id.ToString(), "", null, false);
            yield return StartCoroutine(blocksp);
            block.sprite = (Sprite)blocksp.Current;
            spriteData += block.sprite.name + "(OB): bounds=" + block.sprite.bounds + ", size=" + block.sprite.bounds.size + ", ppu=" + block.sprite.pixelsPerUnit + "\n";
            load.AddProgress();
            yield return null;
        }

        // Voices load after all sprites. A repeated voice id is downloaded only once, yet progress
        // still advances for every line.
        voiceclips = new Dictionary<string, AudioClip>();
        foreach (MiniGameDataController.Serif serif in MiniGameDataController.result_PeepStart.response.peep.serif)
        {
            foreach (MiniGameDataController.SerifData serifdata in serif.data)
            {
                if (!voiceclips.ContainsKey(serifdata.serif_voice))
                {
                    var voicespan = DownloadManager.GetManager().IGetVoice(serifdata.serif_voice);
                    yield return StartCoroutine(voicespan);
                    voiceclips[serifdata.serif_voice] = (AudioClip)voicespan.Current;
                }

                load.AddProgress();
                yield return null;
            }
        }

        // 安全のために、円形コライダーをaddしてる
        maskCollider = maskColliderObj.AddComponent<CircleCollider2D>();
        maskctrl = maskCollider.GetComponent<MiniGameMaskAreaController>();
        TimeGaugeFillGrayScale = TimeGaugeFill.GetComponent<_2dxFX_GrayScale>();

        // Re-finds Characters by name, overriding the serialized reference; InitializeObjects
        // parents every character under it.
        Characters = GameObject.Find("Characters").transform;

        // GameTime counts down from the time limit, while GameTimeCountUp counts up from zero.
        GameTime = MiniGameDataController.peep.time_limit;
        GameTimeCountUp = 0;

        // Objects and UI are built before ChangeBackground(true), which sets the first background
        // sprite directly without a transition.
        InitializeObjects();
        InitializeUIs();
        ChangeBackground(true);

        // Initial view before staging: the finder is opaque, the camera centre is (0, 5.7) and the
        // mask collider is at scale 4. The game HUD stays hidden until GameStart shows it.
        finder.DOFade(1f, 0f);
        CameraCenterPosition = new Vector2(0, 5.7f);
        maskCollider.transform.DOScale(4f, 0f);
        GameObject.Find("Canvas/Game").GetComponent<CanvasGroup>().DOFade(0f, 0f);
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        load.Hide();

        // One frame passes after the load screen hides, before the scene fades in.
        yield return null;

        SceneDirector.FadeIn();

        // The how-to modal shows once per device, tracked by a PlayerPrefs flag, and never during
        // the tutorial. Staging waits for the modal to close.
        if (!TutorialManager.IsPlaying && PlayerPrefs.GetInt("HowToReadNozokimi", 0) == 0)
        {
            PlayerPrefs.SetInt("HowToReadNozokimi", 1);
            ModalController.CreateModalObject("TextAndImageTabModal").GetComponent<TextAndImageTabModal>().Initialize(howtocontent, () =>
            {
                StartStaging();
            });
        }
        else
        {
            StartStaging();
        }
    }

    /// <summary>
    /// Plays a 3-second intro. Gray scale and blur ease from full to none while the camera moves to
    /// z -22.5, the midpoint of its range, and GameStart runs when the move completes. It also
    /// starts looping zoom-hint arrows and parks the gauge and title off screen, storing their
    /// positions for GameStart.
    /// </summary>
    private void StartStaging()
    {
        {
            float t = 3f;
            DOTween.To(() => { return 1f; }, (float x) =>
            {
                ppvol_GrayScale.weight = x;
                SetBlur(x);
            }, 0, t);

            objectcam.transform.DOMoveZ((CameraPosMax + CameraPosMin) / 2f, t).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                GameStart();
            });
        }

        // SetBlur is called from the tween above and later from UpdateUIs, and both depend on this
        // reference.
        blur = objectcam.GetComponent<BlurOptimized>();

        // 上下アイコンのアニメーション
        zoomImage.transform.Find("ArrowU").GetComponent<RectTransform>().DOAnchorPos(new Vector2(20, 20), 1f).SetRelative().SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        zoomImage.transform.Find("ArrowD").GetComponent<RectTransform>().DOAnchorPos(new Vector2(-20, -20), 1f).SetRelative().SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

        defaultAncPosGauge = RemainTimeRect.anchoredPosition;
        defaultAncPosTitle = StageNameRect.anchoredPosition;

        // Shifts the gauge left and the title right by their own widths; GameStart slides them
        // back.
        RemainTimeRect.anchoredPosition = new Vector2(-RemainTimeRect.sizeDelta.x, RemainTimeRect.anchoredPosition.y);
        StageNameRect.anchoredPosition = new Vector2(StageNameRect.sizeDelta.x, StageNameRect.anchoredPosition.y);

        isReady = true;
    }

    /// <summary>
    /// Reads camera input every frame while active; GameUpdate applies the resulting centre at the
    /// physics rate.
    /// </summary>
    private void Update()
    {
        if (isGameActive)
        {
            if (Input.touchCount == 1)
            {
                Touch t = Input.GetTouch(0);
                if (t.phase == TouchPhase.Moved)
                {
                    Vector2 touchDeltaPosition = t.deltaPosition;
                    // Dragging moves the view opposite to the finger: a 50-pixel swipe to the
                    // right shifts the centre 0.5 units left.
                    CameraCenterPosition = CameraCenterPosition - (touchDeltaPosition / 100);
                }
            }

            // Keyboard axes add up to a third of a unit per frame on each axis.
            CameraCenterPosition.x += Input.GetAxis("Horizontal") / 3;
            CameraCenterPosition.y += Input.GetAxis("Vertical") / 3;

            // Idle time counts only while the countdown runs, so a blackout background change does
            // not add to it.
            if (0 < Input.touchCount)
            {
                noTouchTime = 0;
            }
            else
            {
                if (!IsTimerStop())
                {
                    noTouchTime += Time.deltaTime;
                }
            }
        }

        // macOS editor shortcuts: T sets 1800 seconds remaining, B grants a box, Q ends the game
        // and Space cycles the debug view.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (Input.GetKeyDown(KeyCode.T)) { GameTime = 30 * 60; }
            if (Input.GetKeyDown(KeyCode.B)) { GetBox(); }
            if (Input.GetKeyDown(KeyCode.Q)) { TimeUp(); }
            if (Input.GetKeyDown(KeyCode.Space)) { ShowDebugInfo(); }
        }
    }

    /// <summary>
    /// Maps a blur level from 0 to 1 onto the effect. Level 1 gives downsample 2, size 10 and four
    /// iterations. Level 0.4 gives downsample 0, size 4 and two iterations. Level 0 gives 0, 0 and
    /// one iteration.
    /// </summary>
    private void SetBlur(float val)
    {
        blur.downsample = (int)(2 * val);
        blur.blurSize = val * 10;
        blur.blurIterations = (int)(1 + 3 * val);
    }

    /// <summary>
    /// Runs play and the round state machine at the physics rate. timer advances only while active,
    /// so clearing isGameActive also freezes the round.
    /// </summary>
    void FixedUpdate()
    {
        if (!isReady) { return; }

        if (isGameActive)
        {
            GameUpdate();
            UpdateUIs();
            UpdateDebugInfo();
        }
        if (!isGameActive) { return; }

        timer += Time.deltaTime;
        // Each transition resets timer and sets the next wait. When state 3 ends, the game either
        // ends, changes background or starts a new round through SetMove.
        if (nextstepTime < timer)
        {
            if (gameState == 1)
            {
                StartGameState2();
            }
            else if (gameState == 2)
            {
                StartGameState3();
            }
            else if (gameState == 3)
            {
                EndGameState3();
            }
        }
    }

    /// <summary>
    /// Writes the stage name and starts an endless pulse on the score icon.
    /// </summary>
    private void InitializeUIs()
    {
        GameObject.Find("Canvas/Game/StageName/Text").GetComponent<Text>().text = MiniGameDataController.peep.name;
        ScoreRect.transform.Find("FP/Image").GetComponent<Image>().transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 1f).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Spawns one character per entry from a single prefab. It then covers each mask with a grid of
    /// invisible cube cells and keeps only the cells over the sprite's shape, which GetFr later
    /// counts. It also creates a sprite object per block, points every background entry at the
    /// shared Background renderer, fills default serif timings and hides all faces.
    /// </summary>
    private void InitializeObjects()
    {
        int charaCnt = MiniGameDataController.result_PeepStart.response.peep.chara.Length;
        targetImages = new SpriteRenderer[charaCnt];
        for (int i = 0; i < charaCnt; i++)
        {
            // Spriteの大きさがバラバラなのでこちらで統一
            GameObject chara = Instantiate(Resources.Load("MiniGame/Characters/Kurose")) as GameObject;
            MiniGameCharacterController ctrl = chara.GetComponent<MiniGameCharacterController>();
            MiniGameDataController.Chara c = MiniGameDataController.result_PeepStart.response.peep.chara[i];
            // ID is the spawn index, while the object is named after the entry's number.
            ctrl.ID = i;
            chara.name = "" + c.number;
            c.spriteBaseRenderer = chara.GetComponent<SpriteRenderer>();
            // Sorting order rounds z up, so z = 2.3 draws at order 3.
            c.spriteBaseRenderer.sortingOrder = Mathf.CeilToInt(c.z); // If need only to change the depth in camera.
            c.spriteBaseRenderer.transform.Find("Face").GetComponent<SpriteRenderer>().sortingOrder = c.spriteBaseRenderer.sortingOrder; // Change the face depth too.
            c.spriteMaskRenderer = chara.transform.Find("Mask").GetComponent<SpriteRenderer>();
            c.spriteEmotionRenderer = chara.transform.Find("Face").GetComponent<SpriteRenderer>();

            // The mask child is the scoring target; its parent carries the controller that
            // getAllCharacterController reads.
            targetImages[i] = ctrl.transform.Find("Mask").GetComponent<SpriteRenderer>();

            ctrl.transform.SetParent(Characters);
            // Data x and y are scaled by posscale and z is negated: (1.5, 2, 3) becomes (6, 8,
            // -3).
            chara.transform.localPosition = new Vector3(c.x * posscale, c.y * posscale, -c.z);
            chara.transform.localScale = new Vector3(1.5f, 1.5f, 1);

            c.spriteBaseRenderer.sprite = c.spriteBase;
            c.spriteMaskRenderer.sprite = c.spriteMask;
        }
        foreach (SpriteRenderer target in targetImages)
        {
            // Any existing polygon collider is replaced by a new one, which Unity shapes from the
            // mask sprite's outline.
            if (target.GetComponent<PolygonCollider2D>() != null)
            {
                Destroy(target.GetComponent<PolygonCollider2D>());
            }
            target.gameObject.AddComponent<PolygonCollider2D>();

            // Sizes the grid from the world-space bounds: a 1.3 by 0.7 mask gives 6 columns and 3
            // rows. Cell centres are laid out from the lower-left corner, and every cell starts
            // fully transparent.
            Vector2 wh = target.bounds.size;
            int w = (int)(wh.x / colCellSize.x);
            int h = (int)(wh.y / colCellSize.y);
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    GameObject collider = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    collider.name = "" + i + "," + j;
                    collider.transform.SetParent(target.transform);
                    collider.transform.localScale = colCellSize;
                    collider.transform.localPosition = new Vector3((i + 0.5f) * colCellSize.x - wh.x / 2f, (j + 0.5f) * colCellSize.y - wh.y / 2f, 0);
                    collider.GetComponent<Renderer>().material = debugColliderMaterial;
                    collider.GetComponent<MeshRenderer>().material.color = new Color(1, 1, 1, 0);
                }
            }

            // A cell survives if a ray from its centre or any of its four corners hits this mask's
            // polygon collider; the rest are destroyed. Destroy takes effect at the end of the
            // frame, so the next loop still visits them.
            foreach (Transform col in target.transform)
            {
                Vector2 p = col.transform.position;
                Vector2[] points = new Vector2[5] { p, p + new Vector2(colCellSize.x, colCellSize.y) / 2, p + new Vector2(colCellSize.x, -colCellSize.y) / 2, p + new Vector2(-colCellSize.x, colCellSize.y) / 2, p + new Vector2(-colCellSize.x, -colCellSize.y) / 2 };
                bool hit = false;
                foreach (Vector2 point in points)
                {
                    RaycastHit2D ray = Physics2D.Raycast(point, Vector3.forward, 2f, targetLayer);
                    if (ray.collider && ray.collider.gameObject == target.gameObject)
                    {
                        hit = true;
                        break;
                    }
                }
                if (hit)
                {
                    col.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
                }
                else
                {
                    Destroy(col.gameObject);
                }
            }

            foreach (Transform col in target.transform)
            {
                Destroy(col.GetComponent<MeshCollider>());
            }
        }
        Transform objects = GameObject.Find("Objects").transform;
        // Each block becomes a sprite object on the MiniGameObject layer with a BlockController
        // that moves it. It is placed by the same posscale and negated-z rules as the characters.
        foreach (MiniGameDataController.Block block in MiniGameDataController.result_PeepStart.response.peep.block)
        {
            GameObject blockObject = new GameObject();
            blockObject.AddComponent<BlockController>().block = block;
            block.spriteRenderer = blockObject.AddComponent<SpriteRenderer>();
            block.spriteRenderer.sprite = block.sprite;
            block.spriteRenderer.sortingOrder = block.z;
            blockObject.transform.SetParent(objects);
            blockObject.layer = LayerMask.NameToLayer("MiniGameObject");
            blockObject.transform.localPosition = new Vector3(block.x * posscale, block.y * posscale, -block.z);

            // A scale of 0 leaves the default size. Any other value is divided by 100 and applied
            // to all three axes.
            if (block.scale != 0)
            {
                float scalef = block.scale / 100;
                blockObject.transform.localScale = new Vector3(scalef, scalef, scalef);
            }
        }
        // Every background entry shares the one Background renderer found in the scene.
        foreach (MiniGameDataController.BG bg in MiniGameDataController.result_PeepStart.response.peep.bg)
        {
            bg.spriteRenderer = GameObject.Find("Background").GetComponent<SpriteRenderer>();
        }

        // Zero timings fall back to defaults: 2 seconds before the first line and 4 seconds after
        // each line.
        if (MiniGameDataController.peep.start_serif1_time == 0) { MiniGameDataController.peep.start_serif1_time = 2f; }
        if (MiniGameDataController.peep.end_serif1_time == 0) { MiniGameDataController.peep.end_serif1_time = 4f; }
        if (MiniGameDataController.peep.end_serif2_time == 0) { MiniGameDataController.peep.end_serif2_time = 4f; }

        // Faces start hidden and appear only when a line is read.
        ChangeFace(null);
    }

    /// <summary>
    /// Starts play: BGM, the HUD slide-in, the first round and the camera drift. Fr starts at 1
    /// because GetFr first runs a second later, which keeps the outside warning off for that first
    /// second.
    /// </summary>
    private void GameStart()
    {
        BGMController.GetController().PlayBGM(bgm);

        Fr = 1f;
        isGameActive = true;

        float t = 0.5f;
        Ease ease = Ease.OutSine;
        StageNameRect.DOAnchorPos(defaultAncPosTitle, t).SetEase(ease);
        RemainTimeRect.DOAnchorPos(defaultAncPosGauge, t).SetEase(ease);
        GameObject.Find("Canvas/Game").GetComponent<CanvasGroup>().DOFade(1f, 0f);

        SetMove();
        SetCameraAnimation();
    }


    /// <summary>
    /// Tweens the drift offset to a random point in [-1, 1] on each axis over 2 to 5 seconds, then
    /// chains another, so the view wanders until TimeUp pauses it.
    /// </summary>
    void SetCameraAnimation()
    {
        float dx = Random.Range(-1f, 1f);
        float dy = Random.Range(-1f, 1f);
        float t = Random.Range(2.0f, 5.0f);
        CameraAnimation = DOTween
            .To(() => { return shake_dpos; }, (Vector2 x) =>
            {
                shake_dpos = x;
            }, new Vector2(dx, dy), t)
            .SetEase(Ease.InOutSine)
            .OnComplete(() =>
            {
                SetCameraAnimation();
            });
    }

    /// <summary>
    /// Begins a new round: it clears the background-change flag, hides faces, enters state 1 and
    /// reads a move pattern. Each character's previous hop tween is killed. If the pattern's speed
    /// is non-zero, each character starts an endless in-place hop, 0.3 high and once per second,
    /// after its own random 0 to 1 second delay, so the hops fall out of step.
    /// </summary>
    void SetMove()
    {
        if (!isGameActive) { return; }

        isChangingBackground = false;

        ChangeFace(null);
        StartGameState1();

        MiniGameDataController.Chara chara = MiniGameDataController.GetCharacterMovePattern();
        for (int i = 0; i < targetImages.Length; i++)
        {
            SpriteRenderer targetImage = targetImages[i];
            MiniGameCharacterController characterctrl = targetImage.transform.parent.GetComponent<MiniGameCharacterController>();
            characterctrl.TweenCharacterMove.Kill();
            if (chara.speed != 0)
            {
                DOVirtual.DelayedCall(Random.Range(0f, 1f), () =>
                {
                    characterctrl.TweenCharacterMove =
                        targetImage.transform.parent.DOLocalJump(targetImage.transform.parent.localPosition, 0.3f, 1, 1f)
                        .SetLoops(-1, LoopType.Restart);
                });
            }
        }
    }

    /// <summary>
    /// Enters state 1 and picks this round's serif by weight. It draws r from 0 up to the weight
    /// total and takes the first serif whose running sum reaches r. If all weights are 0, r is 0
    /// and the first serif is taken; with no serifs, the previous pick stays.
    /// </summary>
    void StartGameState1()
    {
        Debug.Log("StartGameState1: nextstep=" + MiniGameDataController.peep.start_serif1_time);
        gameState = 1;
        timer = 0;
        nextstepTime = MiniGameDataController.peep.start_serif1_time;

        int weightAll = 0;
        foreach (MiniGameDataController.Serif s in MiniGameDataController.peep.serif) { weightAll += s.weight; }
        int r = Random.Range(0, weightAll);

        weightAll = 0;
        foreach (MiniGameDataController.Serif s in MiniGameDataController.peep.serif)
        {
            weightAll += s.weight;
            if (r <= weightAll)
            {
                serif = s;
                break;
            }
        }
    }
    /// <summary>
    /// State 2 plays the first line and waits end_serif1_time.
    /// </summary>
    void StartGameState2()
    {
        gameState = 2;
        timer = 0;
        nextstepTime = MiniGameDataController.peep.end_serif1_time;
        ReadSerif(serif.data[0]);
    }
    /// <summary>
    /// State 3 scores the current view before playing the second line, then waits end_serif2_time.
    /// </summary>
    void StartGameState3()
    {
        gameState = 3;
        timer = 0;
        nextstepTime = MiniGameDataController.peep.end_serif2_time;
        JudgeValue();
        ReadSerif(serif.data[1]);
    }
    /// <summary>
    /// Called when state 3's wait ends. A background change needs at least two backgrounds and the
    /// current one shown longer than its time; otherwise a new round starts.
    /// </summary>
    void EndGameState3()
    {
        if (GameTime <= 0)
        {
            TimeUp();
        }
        else
        {
            if (BackgroundMinTime < BackgroundShowingTime && 2 <= MiniGameDataController.result_PeepStart.response.peep.bg.Length)
            {
                ChangeBackground(false);
            }
            else
            {
                SetMove();
            }
        }
    }

    /// <summary>
    /// Null hides every face. Otherwise it shows the face of the character whose attribute id
    /// matches the speaker, indexing spriteEmotions by serif_face, where slots 1 to 4 hold sprites.
    /// An unknown speaker changes nothing, and other faces keep their state.
    /// </summary>
    private void ChangeFace(MiniGameDataController.SerifData serifdata)
    {
        if (serifdata == null)
        {
            foreach (MiniGameDataController.Chara chara in MiniGameDataController.peep.chara) { chara.spriteEmotionRenderer.enabled = false; }
        }
        else
        {
            MiniGameDataController.Chara c = null;
            foreach (MiniGameDataController.Chara chara in MiniGameDataController.peep.chara)
            {
                if (chara.avatar_attribute_id == serifdata.serif_chara) { c = chara; break; }
            }
            if (c != null)
            {
                c.spriteEmotionRenderer.enabled = true;
                c.spriteEmotionRenderer.sprite = c.spriteEmotions[serifdata.serif_face];
            }
        }
    }

    /// <summary>
    /// Chooses the next background and shows it. With bg_random_flag 0 the index goes 0, 1, 2 and
    /// then stays on the last entry: with three backgrounds, 2 steps to 3 and is clamped back to 2.
    /// Any other flag draws the index at random. The first call, or a single background, swaps the
    /// sprite directly; otherwise bg_fade_flag selects a blackout or a cross-fade.
    /// </summary>
    private void ChangeBackground(bool isInitialize)
    {
        Debug.Log("ChangeBackground: Initialize=" + isInitialize);
        if (MiniGameDataController.result_PeepStart.response.peep.bg_random_flag == 0
        && BackgroundIndex < MiniGameDataController.result_PeepStart.response.peep.bg.Length)
        {
            if (isInitialize)
            {
                BackgroundIndex = 0;
            }
            else
            {
                BackgroundIndex++;
            }
        }
        else
        {
            BackgroundIndex = Random.Range(0, MiniGameDataController.result_PeepStart.response.peep.bg.Length);
        }

        if (MiniGameDataController.result_PeepStart.response.peep.bg.Length <= BackgroundIndex)
        {
            BackgroundIndex = MiniGameDataController.result_PeepStart.response.peep.bg.Length - 1;
        }

        MiniGameDataController.BG newBG = MiniGameDataController.result_PeepStart.response.peep.bg[BackgroundIndex];
        // The new background's time becomes the minimum showing time that EndGameState3 checks.
        BackgroundMinTime = newBG.time;

        if (isInitialize || MiniGameDataController.result_PeepStart.response.peep.bg.Length < 2)
        {
            Background.GetComponent<SpriteRenderer>().sprite = newBG.sprite;
            // 背景を巨大化させる
            Background.GetComponent<SpriteRenderer>().size = new Vector2(300, 3.2f);
        }
        else
        {
            // Blackout mode: isChangingBackground stops the countdown while the blackout volume
            // fades in over 1 second. The sprite swaps at full black, and the 1-second fade back
            // ends by starting a new round and resetting the showing time.
            if (MiniGameDataController.peep.bg_fade_flag == 0)
            {
                float tmpFadeWeight = 0;
                isChangingBackground = true;
                DOTween.To(() => { return 0f; }, (float x) => { tmpFadeWeight = x; }, 1, 1f)
                .SetEase(Ease.Linear)
                .OnUpdate(() => { ppvol_Blackout.weight = tmpFadeWeight; })
                .OnComplete(() =>
                {
                    for (int i = 0; ; i++)
                    {
                        Characters.position = new Vector3(Random.Range(-10, 10), Characters.position.y, Characters.position.z);
                        if (100 < i)
                        {
                            Objects.gameObject.SetActive(false);
                            break;
                        }
                    }
                    Background.GetComponent<SpriteRenderer>().sprite = newBG.sprite;

                    DOTween.To(() => { return 1f; }, (float x) => { tmpFadeWeight = x; }, 0, 1f)
                    .SetEase(Ease.Linear)
                    .OnUpdate(() => { ppvol_Blackout.weight = tmpFadeWeight; })
                    .OnComplete(() =>
                    {
                        isChangingBackground = false;
                        SetMove();
                        BackgroundShowingTime = 0f;
                    });

                });
            }
            else
            {
                // Cross-fade mode: a copy of the current background fades in over 2 seconds as the
                // old one fades out. The copy becomes Background for the next change, and the
                // round restarts at once without stopping the countdown.
                float delayTime = 2f;
                Transform newBackground = Instantiate(Background);
                newBackground.name = "Background_" + BackgroundIndex;
                SpriteRenderer newRenderer = newBackground.GetComponent<SpriteRenderer>();
                newRenderer.sprite = newBG.sprite;
                newRenderer.color = new Color(1, 1, 1, 0f);
                Background.GetComponent<SpriteRenderer>().DOFade(0f, delayTime).SetEase(Ease.Linear);
                newRenderer.DOFade(1f, delayTime).SetEase(Ease.Linear);
                BackgroundShowingTime = 0;
                SetMove();
                Background = newBackground;
            }
        }
    }

    /// <summary>
    /// Per-step play logic. It refreshes Fr once a second, applies zoom within the camera range and
    /// moves the characters. It then places the camera at the centre plus drift, and runs or
    /// freezes the countdown according to IsTimerStop.
    /// </summary>
    void GameUpdate()
    {
        frtimer += Time.deltaTime;
        if (frupdatetime <= frtimer)
        {
            Fr = GetFr();
            frtimer = 0;
        }

        // ゲージタイマー
        TimeGaugeFillGrayScale.enabled = IsTimerStop();
        TimeGaugeFillGrayScale.CallUpdate();

        // ズーム
        Vector3 cammove = objectcam.transform.position;
        // Scroll adds a tenth per notch, and a two-finger pinch subtracts value/70; z is then
        // clamped to -40..-5.
        cammove.z += Input.mouseScrollDelta.y / 10f;
        if (Input.touchCount == 2) { cammove.z -= PinchInOutValueGetter.value / 70f; }
        if (cammove.z < CameraPosMin) { cammove.z = CameraPosMin; }
        else if (CameraPosMax < cammove.z) { cammove.z = CameraPosMax; }
        objectcam.transform.position = cammove;

        BackgroundShowingTime += Time.deltaTime;

        // All characters share the first character's speed and move left together under
        // Characters: speed 20 moves them 0.02 units per step.
        float nowspeed = MiniGameDataController.result_PeepStart.response.peep.chara[0].speed;
        Characters.position -= new Vector3(nowspeed * speedscale, 0, 0);

        // Drift is scaled by fov_speed, so with fov_speed 2 the view can sit up to 2 units from
        // the centre on each axis. z keeps the zoom computed above.
        Vector3 cameramove = CameraCenterPosition + (shake_dpos * MiniGameDataController.peep.fov_speed);
        cameramove.z = objectcam.transform.position.z;

        // Both the stored centre and the final camera y are kept within 0..20, so dragging cannot
        // push the target past those limits.
        float min = 0, max = 20;
        if (CameraCenterPosition.y < min) { CameraCenterPosition.y = min; }
        else if (max < CameraCenterPosition.y) { CameraCenterPosition.y = max; }

        if (cameramove.y < min) { cameramove.y = min; }
        else if (max < cameramove.y) { cameramove.y = max; }

        objectcam.transform.position = cameramove;

        if (IsTimerStop())
        {
            TweenJudge.Pause();
            foreach (MiniGameCharacterController con in getAllCharacterController())
            {
                con.TweenFaceChange.Pause();
                con.TweenActChange.Pause();
            }
        }
        else
        {
            TweenJudge.Play();
            foreach (MiniGameCharacterController con in getAllCharacterController())
            {
                con.TweenFaceChange.Play();
                con.TweenActChange.Play();
            }

            // The gauge fills with elapsed time: with a 60-second limit, 15 seconds of play gives
            // 0.25.
            GameTime -= Time.deltaTime;
            GameTimeCountUp += Time.deltaTime;
            image_timergauge.fillAmount = GameTimeCountUp / MiniGameDataController.peep.time_limit;
        }
    }

    Tween TimeGaugeTween;
    /// <summary>
    /// Blinking warning tweens. Null means no blink is running, which stops UpdateUIs from starting
    /// a second one.
    /// </summary>
    Tween ZoomWarningTween, OutsideWarningTween;
    Vector3 StartTapPosition, TmpTapPosition;
    int tmpTouchCount = 0;

    /// <summary>
    /// Refreshes the HUD each step: the elapsed-time text, the blur and outside warnings driven by
    /// Fr and the blur level, the blur from the focus score, and a side arrow pointing toward the
    /// characters.
    /// </summary>
    void UpdateUIs()
    {
        float showtimer = GameTimeCountUp;

        RecText.text = "";
        if (isGameActive) { RecText.text += "<color=#e93535>●</color> "; }
        // Elapsed time is shown as mm:ss, so 75.4 seconds reads 01:15.
        RecText.text += "" + ((int)(showtimer / 60)).ToString().PadLeft(2, '0') + ":" + ((int)(showtimer % 60)).ToString().PadLeft(2, '0');

        // The zoom warning blinks when blur is at full strength (downsample 2 or more, left by the
        // previous SetBlur) while more than half the cells are visible. It stops when blur is off
        // or the view leaves the characters.
        if (2 <= blur.downsample && ZoomWarningTween == null && CameraWarningDr < Fr)
        {
            zoomImage.GetComponent<CanvasGroup>().DOFade(.5f, 0f);
            ZoomWarningTween = zoomImage.GetComponent<CanvasGroup>().DOFade(1f, 1f)
                                .SetLoops(-1, LoopType.Yoyo)
                                .SetEase(Ease.InOutSine);
        }
        else if (blur.downsample == 0 || Fr < CameraWarningDr)
        {
            ZoomWarningTween.Kill();
            ZoomWarningTween = null;
            zoomImage.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
        }

        // Below half visibility, the outside image blinks and plays the area-out sound on each
        // blink step while active, and gray scale fades to full in 0.5 seconds. tmpPPVolumeWeight
        // holds the current weight, so the opposite fade continues from wherever this one stopped.
        if (Fr < CameraWarningDr && OutsideWarningTween == null)
        {
            outsideImage.DOFade(0f, 0f);
            OutsideWarningTween = outsideImage.DOFade(1f, 1f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutSine)
                .OnStepComplete(() =>
                {
                    if (isGameActive)
                    {
                        SEController.GetController().PlaySE(se_areaout);
                    }
                });
            DOTween.To(() => { return tmpPPVolumeWeight; }, (float x) =>
            {
                tmpPPVolumeWeight = x;
            }, 1, 0.5f)
            .SetEase(Ease.Linear)
                .OnUpdate(() =>
                {
                    ppvol_GrayScale.weight = tmpPPVolumeWeight;
                });
        }
        else if (CameraWarningDr <= Fr)
        {
            OutsideWarningTween.Kill();
            OutsideWarningTween = null;
            outsideImage.DOFade(0f, 0.5f);
            DOTween.To(() => { return tmpPPVolumeWeight; }, (float x) =>
            {
                tmpPPVolumeWeight = x;
            }, 0, 0.5f)
            .SetEase(Ease.Linear)
            .OnUpdate(() =>
            {
                ppvol_GrayScale.weight = tmpPPVolumeWeight;
            });
        }

        // Blur is one minus the clamped focus score: Fs of 1 or more gives no blur, Fs 0.25 gives
        // 0.75, and Fs of 0 or below gives full blur.
        float fs = GetFs();
        float fsbokashi = 1 - Mathf.Clamp(fs, 0, 1);
        SetBlur(fsbokashi);

        // The arrow uses only the horizontal offset from the camera to the characters, so it
        // points straight left or right. It sits a third of the canvas width from centre and takes
        // the outside warning's alpha, so it shows only with that warning.
        Vector3 imageTargetScreenPos = (Vector2)Characters.position - (Vector2)objectcam.transform.position; imageTargetScreenPos.y = 0;
        ImageTargetDirection.transform.right = imageTargetScreenPos;
        Vector3 anchoredPos = (imageTargetScreenPos.normalized) * GameObject.Find("Canvas").GetComponent<RectTransform>().rect.width / 3f;
        ImageTargetDirection.rectTransform.anchoredPosition = anchoredPos;
        ImageTargetDirection.color = new Color(1, 1, 1, outsideImage.color.a);
    }

    /// <summary>
    /// Stops play and turns isGameActive off. The drift pauses, and gray scale and blur rise to
    /// full over 2 seconds while the camera pans to the characters' x and the first character's
    /// Center y. Character hops pause, and GameEnd sends the result.
    /// </summary>
    void TimeUp()
    {
        isGameActive = false;

        CameraAnimation.Pause();

        float t = 2f;

        DOTween.To(() => { return 0f; }, (float x) =>
        {
            ppvol_GrayScale.weight = x;
            SetBlur(x);
        }, 1, t);
        objectcam.transform.DOMoveX(Characters.transform.position.x, t).SetEase(Ease.InOutSine);
        objectcam.transform.DOMoveY(Characters.GetChild(0).Find("Center").position.y, t).SetEase(Ease.InOutSine);

        finder.DOFade(0f, 1f);

        foreach (MiniGameCharacterController con in getAllCharacterController())
        {
            con.TweenCharacterMove.Pause();
        }
        TweenJudge.Kill();

        SEController.GetController().PlaySE(se_endgame);

        GameEnd();
    }

    /// <summary>
    /// Wraps IGameEnd in a plain method so a callback can restart the whole end sequence, analytics
    /// calls included.
    /// </summary>
    void GameEnd()
    {
        StartCoroutine(IGameEnd());
    }

    /// <summary>
    /// Records the play in analytics and sends the point and box totals. On success it shows the
    /// result modal: a point count-up, then one reveal per treasure. A missing or failed response
    /// stops here without showing the modal.
    /// </summary>
    private IEnumerator IGameEnd()
    {
        Debug.Log("<color=orange>ReproTracked:ノゾキミ</color>");
        Repro.Track("ノゾキミ_【画面】ステージ選択");
        Repro.SetIntUserProfile("経験有無_ノゾキミ", 1);

        ZoomWarningTween.Kill();
        zoomImage.DOFade(0f, 0.5f);

        // The callback passed in is the error dialog's retry, which calls GameEnd again; a failed
        // request ends here and leaves the retry to that dialog.
        yield return StartCoroutine(MiniGameDataController.GetController().IPeepEndAPI(getFPCount, getBoxCount, () => { GameEnd(); }));

        if (MiniGameDataController.result_PeepEnd == null || MiniGameDataController.result_PeepEnd.status != (int)APIResponseStatus.Success)
        {
            yield break;
        }

        // 結果表示------------------
        GameObject result = canvas.transform.Find("Result").gameObject;

        {
            Transform Items = result.transform.Find("Modal/GetItems");
            for (int i = 0; i < Items.childCount; i++)
            {
                // Item cells beyond the treasure count are hidden. There must be at least as many
                // cells as treasures, since GetChild(i) is called for each treasure.
                Items.GetChild(i).GetComponent<CanvasGroup>().alpha = i < MiniGameDataController.result_PeepEnd.response.treasure.Length ? 1 : 0;
            }

            ModalController ctrl = result.GetComponent<ModalController>();
            ctrl.Initialize();
            ctrl.leaveModalWhenClose = true;

            SEController.GetController().PlaySE(se_showresult);
            Text resultvalText = result.transform.Find("Modal/FP/Value").GetComponent<Text>();

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            DOVirtual.DelayedCall(0.5f, () =>
            {
                AudioSource aud = Instantiate(SEController.GetController().gameObject).GetComponent<AudioSource>();
                aud.PlayOneShot(se_resultnum);

                // Counts the shown value up from 0 to getFPCount over 3 seconds; SetUpdate(true)
                // makes it ignore Time.timeScale.
                DOTween.To(() => { return 0; }, (int x) =>
                {
                    resultvalText.text = "" + x;
                }, getFPCount, 3).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
                {
                });
            });
            // Each reveal fires one second after this 3-second wait, at about 4 seconds, just
            // after the count-up ends at 3.5.
            yield return new WaitForSeconds(3f);

            for (int i = 0; i < MiniGameDataController.result_PeepEnd.response.treasure.Length; i++)
            {
                // index copies i for the closures below; a for loop shares one i across
                // iterations, so without the copy the lambdas would see its final value.
                int index = i;
                Items.GetChild(i).GetComponent<CanvasGroup>().alpha = 1f;
                PuzzleDataController.Treasure treasure = MiniGameDataController.result_PeepEnd.response.treasure[i];
                Transform IconCell = Items.GetChild(i);
                Image boximg = IconCell.transform.Find("Box").GetComponent<Image>();
                Image avatarimg = IconCell.transform.Find("Icon").GetComponent<Image>();
                DownloadManager.GetManager().GetTexture(avatarimg, "AvatarIcon", treasure.file_id_icon.ToString(), "");
                // The icon downloads while hidden and appears when the shine effect reaches full
                // size.
                avatarimg.enabled = false;

                DOVirtual.DelayedCall(1f, () =>
                {
                    // Every reveal uses the same 1-second delay, so they all happen together and
                    // the sound plays once, for the first item.
                    if (index == 0) { SEController.GetController().PlaySE(se_getitem); }
                    GameObject effectobj = Instantiate(BoxShineEffect, Vector3.zero, Quaternion.Euler(0, 0, 0), IconCell);
                    RectTransform effectrect = effectobj.transform.GetComponent<RectTransform>();

                    effectrect.anchoredPosition = Vector2.zero;
                    effectrect.sizeDelta = Vector2.zero;
                    // The shine grows from zero to 400 by 400 in 1 second. The icon then appears,
                    // and the shine fades over 1 second before it is destroyed.
                    effectrect.DOSizeDelta(new Vector2(400, 400), 1f).SetEase(Ease.OutSine)
                    .OnComplete(() =>
                    {
                        // 完了時要素を消却させ
                        avatarimg.enabled = true;
                        effectrect.GetComponent<Image>().DOFade(0, 1f);
                        effectrect.DOSizeDelta(new Vector2(400, 400), 1f).SetEase(Ease.InSine).OnComplete(() =>
                        {
                            Destroy(effectobj.gameObject);
                        });
                    });
                });
            }
        }
    }

    /// <summary>
    /// Only logs pause and resume; play state is left as it is.
    /// </summary>
    void OnApplicationPause(bool status)
    {
        if (status) // 一時停止に入った瞬間
        {
            Debug.Log("pause!");
        }
        else // 一時停止中断の瞬間
        {
            Debug.Log("resume!");
        }
    }


    /// <summary>
    /// Plays a line only while active: the voice from the preloaded dictionary, the speaker's face
    /// and the speech bubble.
    /// </summary>
    private void ReadSerif(MiniGameDataController.SerifData data)
    {
        if (isGameActive && data != null)
        {
            Debug.Log("ReadSerif: \n" + data.serif_chara + "「" + data.serif_text + "」\nvoice=" + data.serif_voice + ", face=" + data.serif_face);
            VoiceController.GetController().PlayVoice(voiceclips[data.serif_voice]);
            ChangeFace(data);
            ShowFukidashi(data);
        }
    }

    /// <summary>
    /// Scores the current view. A judge value above success_cond is rank 1, above excellent_cond
    /// rank 2, and anything else rank 0. With success 20 and excellent 60, Fr 0.8 and Fs 0.5 give
    /// 0.64 × 0.5 × 100 = 32, so rank 1. Rank 0 plays nothing and pays nothing. Ranks 1 and 2 pay
    /// the same serif reward, show a floating score and may award a box.
    /// </summary>
    private void JudgeValue()
    {
        bool isNormal = false;
        float judgevalue = GetJudgeValue();
        int rank = 0;
        if (MiniGameDataController.peep.success_cond < judgevalue)
        {
            if (MiniGameDataController.peep.excellent_cond < judgevalue) { rank = 2; }
            else { rank = 1; }
        }
        else { rank = 0; }

        switch (rank)
        {
            case 0:
                break;
            case 1:
                SEController.GetController().PlaySE(se_getpoint_Good);
                break;
            case 2:
                SEController.GetController().PlaySE(se_getpoint_Excellent);
                break;
        }

        if (rank == 0) { return; }
        GameObject effect = Instantiate(PrefabScoreEffect, Vector2.zero, Quaternion.Euler(0, 0, 0), GameObject.Find("Canvas").transform);
        RectTransform ScoreValueRect = effect.GetComponent<RectTransform>();
        effect.transform.SetAsFirstSibling();
        ScoreValueRect.anchorMin = new Vector2(.5f, .5f);
        ScoreValueRect.anchorMax = new Vector2(.5f, .5f);

        int scorevalue = 0;
        scorevalue = serif.reward;
        effect.transform.Find("Value").GetComponent<Text>().text = "<size=50>+ </size>" + scorevalue;

        // The total rises over half a second, ignoring timeScale; the result screen reads
        // getFPCount later.
        DOTween.To(() => { return getFPCount; },
         (int x) => { getFPCount = x; },
         getFPCount + scorevalue, .5f).SetEase(Ease.Linear).SetUpdate(true);

        if (0 < scorevalue)
        {
            Image img = ScoreRect.transform.Find("FP").GetComponent<Image>();
            img.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.2f).OnComplete(() =>
            {
                img.transform.DOScale(new Vector3(1, 1, 1), 0.2f);
            });
        }

        CanvasGroup valueCanvasGroup = ScoreValueRect.GetComponent<CanvasGroup>();

        valueCanvasGroup.DOFade(0, 0);
        valueCanvasGroup.DOFade(1, 0.05f);

        // pos random
        Rect canvasRect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;
        // The popup lands at a random spot in the middle two-thirds of the canvas, kept a
        // half-size inside that area, with 200 units less room at the top.
        ScoreValueRect.anchoredPosition = new Vector2(Random.Range((-1 * canvasRect.width / 3 + ScoreValueRect.rect.width / 2), (canvasRect.width / 3 - ScoreValueRect.rect.width / 2)),
                        Random.Range((-1 * canvasRect.height / 3 + ScoreValueRect.rect.height / 2), (canvasRect.height / 3 - ScoreValueRect.rect.height / 2) - 200));

        // anim
        ScoreValueRect.DOAnchorPosY(ScoreValueRect.anchoredPosition.y + 100, 0.6f);

        DOVirtual.DelayedCall(0.4f, () =>
        {
            valueCanvasGroup.DOFade(0f, isNormal ? 0.2f : 1.0f).OnComplete(() => { Destroy(ScoreValueRect.gameObject); });
        });

        // Box chance by rank, as a percentage: a success_treasure_prob of 25 gives a 25 percent
        // chance on rank 1, and rank 0 never gets a box.
        float[] TreasureProbs = new float[]{
            0,
            MiniGameDataController.peep.success_treasure_prob,
            MiniGameDataController.peep.excellent_treasure_prob};
        if (Random.value * 100 < TreasureProbs[rank]) { GetBox(); }
    }

    /// <summary>
    /// Adds to the box count sent at game end and pops a box icon into the score area's item row.
    /// </summary>
    private void GetBox()
    {
        // 画面に宝箱エフェクトが出る感じで
        getBoxCount++;
        GameObject box = Instantiate(Instantiate(PrefabBox));
        RectTransform rect = box.GetComponent<RectTransform>();
        rect.transform.SetParent(ScoreRect.transform.Find("Items"));
        rect.transform.localScale = new Vector3(0, 0, 0);
        rect.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.3f).SetEase(Ease.OutSine);
        rect.transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f).SetEase(Ease.InSine);
    }

    /// <summary>
    /// The countdown stops only during a blackout background change.
    /// </summary>
    private bool IsTimerStop()
    {
        return isChangingBackground;
    }

    // Debug用
    public void ShowDebugInfo()
    {
        // Cycles the view 0 to 6 and then wraps to 0; views 5 and 6 show nothing.
        currentViewIndex++;
        if (6 < currentViewIndex) { currentViewIndex = 0; }
    }
    /// <summary>
    /// Appends a macOS-editor overlay to RecText after UpdateUIs has rewritten it, so FixedUpdate
    /// must call UpdateUIs first. Every view except the empty one also turns on cell tinting in
    /// GetFr.
    /// </summary>
    public void UpdateDebugInfo()
    {
        if (Application.platform != RuntimePlatform.OSXEditor) { return; }

        string args = "";
        isShowCollider = true;
        switch (currentViewIndex)
        {
            case 0:
                args += "Fr: " + Fr.ToString("N") + "\n";
                args += "Fs: " + GetFs().ToString("N") + "\n";

                // 判定表示
                float judgevalue = GetJudgeValue();
                args += "判定値: " + judgevalue.ToString("N") + " ";
                if (MiniGameDataController.peep.success_cond < judgevalue)
                {
                    if (MiniGameDataController.peep.excellent_cond < judgevalue) { args += "大成功"; }
                    else { args += "成功"; }
                }
                else { args += "失敗"; }
                args += "\n";
                args += "成功閾: " + 0 + " => " + MiniGameDataController.peep.success_cond + " => " + MiniGameDataController.peep.excellent_cond + "\n";
                args += "タッチ数: " + Input.touchCount + "\n\n";

                args += "camPos: " + objectcam.transform.position + "\n";
                args += "camOrt: " + objectcam.orthographicSize + "\n";
                args += "canvasPos: " + canvas.transform.position + "\n";
                break;
            case 1:
                foreach (MiniGameDataController.Chara chara in MiniGameDataController.peep.chara)
                {
                    args += "number=" + chara.number + ", charaAttributeID=" + chara.avatar_attribute_id + "\n";
                    args += "spd=" + chara.speed + ", pos=(" + chara.x + "," + chara.y + "," + chara.z + ")\n";
                    args += "\n";
                }
                break;
            case 2:
                for (int i = 0; i < MiniGameDataController.peep.bg.Length; i++)
                {
                    MiniGameDataController.BG bg = MiniGameDataController.peep.bg[i];
                    if (i == BackgroundIndex)
                    {
                        args += (!IsTimerStop()) ? "<color=red>" : "<color=gray>";
                    }
                    args += "number=" + bg.number + ", fileID=" + bg.file_id + ", time=" + bg.time + "\n";
                    if (i == BackgroundIndex) { args += "</color>"; }
                }
                args += "\n";
                break;
            case 3:
                args += "FadeFlag: " + MiniGameDataController.peep.bg_fade_flag + "\n";
                args += "RandFlag: " + MiniGameDataController.peep.bg_random_flag + "\n";
                args += "Index: " + BackgroundIndex + "  ";
                args += "Time: " + BackgroundShowingTime.ToString("N") + "\n";
                args += "IsChanging: " + isChangingBackground.ToString() + "\n";
                break;
            case 4:
                args = spriteData;
                break;
            default:
                isShowCollider = false;
                args = "";
                break;
        }

        if (args != "")
        {
            RecText.text += "\n" + args.Trim();
        }
    }

    /// <summary>
    /// Builds a fresh list each call, taking each character's controller from its mask's parent in
    /// targetImages order.
    /// </summary>
    List<MiniGameCharacterController> getAllCharacterController()
    {
        List<MiniGameCharacterController> con = new List<MiniGameCharacterController>();
        foreach (SpriteRenderer targetImage in targetImages) { con.Add(targetImage.transform.parent.GetComponent<MiniGameCharacterController>()); }
        return con;
    }

    /// <summary>
    /// Counts the mask cells Unity reports as visible to any camera across all characters, divided
    /// by the total cell count: 30 of 120 gives 0.25. isVisible reflects the last rendered frame.
    /// With no cells the division is 0/0, NaN, and isFound becomes false.
    /// </summary>
    float GetFr()
    {
        int areaInCnt = 0, areaAllCnt = 0;
        bool isVisible = true;
        foreach (SpriteRenderer target in targetImages)
        {
            foreach (Transform col in target.transform)
            {
                isVisible = true;
                isVisible = col.transform.GetComponent<Renderer>().isVisible;
                if (isVisible) { areaInCnt++; }
                areaAllCnt++;
                // With debug tinting on, visible cells turn translucent green and hidden ones red;
                // otherwise all stay transparent.
                if (isShowCollider)
                {
                    if (isVisible) { col.GetComponent<MeshRenderer>().material.color = new Color(0f, 1f, 0f, 0.5f); }
                    else { col.GetComponent<MeshRenderer>().material.color = new Color(1f, 0f, 0f, 0.5f); }
                }
                else
                {
                    col.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
                }
            }
        }
        float Fr = (float)areaInCnt / areaAllCnt;
        // isFound compares the visible fraction alone with success_cond, while JudgeValue compares
        // the full judge value.
        isFound = MiniGameDataController.peep.success_cond <= Fr;
        return Fr;
    }

    /// <summary>
    /// Focus score: 35, the width of the z range, minus the camera's orthographic size; an
    /// orthographic size of 34.5 gives 0.5.
    /// </summary>
    float GetFs() { return CameraPosMax - CameraPosMin - objectcam.orthographicSize; }

    /// <summary>
    /// Squares the visible fraction and multiplies it by focus and 100, so visibility weighs more
    /// than focus. It also stores the fresh Fr in the field.
    /// </summary>
    float GetJudgeValue()
    {
        float Fs = GetFs();
        Fr = GetFr();
        return Fr * Fr * Fs * 100;
    }

    /// <summary>
    /// Returns the first character with the given attribute id, or null when none matches.
    /// </summary>
    MiniGameDataController.Chara GetCharacter(int attribute_id)
    {
        foreach (MiniGameDataController.Chara c in MiniGameDataController.peep.chara)
        {
            if (c.avatar_attribute_id == attribute_id) { return c; }
        }
        return null;
    }

    /// <summary>
    /// Current gray-scale weight shared by the fade-in and fade-out tweens in UpdateUIs.
    /// </summary>
    public float tmpPPVolumeWeight;
    /// <summary>
    /// Close tween of the last bubble. ShowFukidashi kills it when a new line opens, so it cannot
    /// hide the new bubble.
    /// </summary>
    Tween tween_WindowClose = null;
    /// <summary>
    /// Seconds since GameUpdate last recomputed Fr.
    /// </summary>
    float frtimer = 0;

    /// <summary>
    /// Opens the speech bubble for a line. The sprite is picked by speaker id: id 3 uses
    /// image_fukidashi[2], and 0 or below uses the first. The bubble is mirrored for any speaker
    /// other than the right-hand character, the text is typed in, and the close is scheduled.
    /// </summary>
    void ShowFukidashi(MiniGameDataController.SerifData data)
    {
        MiniGameDataController.Chara chara = GetCharacter(data.serif_chara);
        RectTransform tran = GameObject.Find("Canvas/Game").transform.Find("Fukidashi").GetComponent<RectTransform>();
        Text text = tran.transform.Find("Text").GetComponent<Text>();
        text.text = "";

        int index = data.serif_chara;
        if (index <= 0) { index = 1; }
        tran.GetComponent<Image>().sprite = image_fukidashi[index - 1];

        bool isRight = (rightCharaAttributeID == data.serif_chara);

        // The bubble opens from zero width, and the scale sign is the mirror: 1 for the right-hand
        // character, -1 otherwise.
        tran.transform.localScale = new Vector3(0, 1, 1);
        tran.gameObject.SetActive(true);

        if (tween_WindowClose != null && tween_WindowClose.IsPlaying()) { tween_WindowClose.Kill(); }
        tran.DOScaleX(isRight ? 1 : -1, animTime).OnComplete(() =>
        {
            // The text gets the same sign, which cancels the bubble's mirror so it reads normally.
            // It types at 0.005 seconds per character, so 40 characters take 0.2 seconds.
            text.transform.DOScaleX(isRight ? 1 : -1, 0f);
            text.DOText(data.serif_text, data.serif_text.Length * 0.005f).SetEase(Ease.Linear);
        });
        // The close starts end_serif2_time minus 0.4 seconds after the call, e.g. 3.6 seconds for
        // a 4-second wait, and hides the bubble when done.
        tween_WindowClose = tran.DOScaleX(0, animTime).OnComplete(() =>
        {
            tran.gameObject.SetActive(false);
        }).SetDelay(MiniGameDataController.peep.end_serif2_time - animTime * 4);
    }

    /// <summary>
    /// Leaves for the home scene and stops the BGM.
    /// </summary>
    public void OnClickResultEnd()
    {
        SceneDirector.ShowHomeScene();
        BGMController.GetController().PlayBGM(null);
    }

    /// <summary>
    /// Pauses by clearing isGameActive, which freezes input, timers and blocks while tweens keep
    /// running, then opens the menu at z 0.
    /// </summary>
    public void OnClickMenuButton()
    {
        if (!isGameActive) { return; }
        Time.timeScale = 1;
        isGameActive = false;
        menuctrl.Initialize();
        Vector3 pos = menuctrl.transform.localPosition;
        pos.z = 0;
        menuctrl.transform.localPosition = pos;
    }

    /// <summary>
    /// Pauses the same way and resumes play when the how-to modal closes.
    /// </summary>
    public void OnClickHelpButton()
    {
        if (!isGameActive) { return; }
        Time.timeScale = 1;
        isGameActive = false;
        ModalController.CreateModalObject("TextAndImageTabModal").GetComponent<TextAndImageTabModal>().Initialize(howtocontent, () =>
        {
            isGameActive = true;
        });
    }

    /// <summary>
    /// Restores normal time scale, stops the BGM and returns home.
    /// </summary>
    public void OnClickMenuFinish()
    {
        Time.timeScale = 1;
        BGMController.GetController().PlayBGM(null);
        SceneDirector.ShowHomeScene();
    }

    /// <summary>
    /// Resumes play and closes the menu.
    /// </summary>
    public void OnClickMenuPlay()
    {
        isGameActive = true;
        Time.timeScale = 1;
        menuctrl.HideModal();
    }

    /// <summary>
    /// Moves a block right each physics step by its own speed times speedscale, only while play is
    /// active, reading the outer class's static fields.
    /// </summary>
    public class BlockController : MonoBehaviour
    {
        public MiniGameDataController.Block block;
        void FixedUpdate()
        {
            if (isGameActive)
            {
                transform.position += new Vector3(block.speed * speedscale, 0, 0);
            }
        }
    }
}
