/*
 * Plays short sound effects for UI and gameplay from clips set in the inspector, keyed by SEType,
 * through one AudioSource held in a static field. GetController finds the instance by its object
 * name, or creates it from a Resources prefab, so click handlers can reach it from anywhere. At
 * start and on every active-scene change, it walks the "Canvas" hierarchy and gives each
 * Selectable an SEEmitter that uses a cancel or accept sound, chosen from the object's name. When
 * it plays a clip, it also moves the source's playback position to the clip's first loud sample.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 全画面のSEを司る奴だよ。
/// </summary>
public class SEController : MonoBehaviour
{
    /// <summary>
    /// None is 0, so a newly added SEEmitter holds None until SetClip runs, and the warning in
    /// AttachSEEmitterToButton looks for that value. The other values count up from 1 in order, so
    /// inserting one in the middle shifts every later number.
    /// </summary>
    public enum SEType {
        None   = 0,//なし
        CommonButtonAccept1 = 1,//ボタンをポチっとする
        CommonButtonAccept2,//右下の、ポチっとにご注意を押した時など
        CommonButtonCancel,//バツボタンとか戻るボタン
        CommonButtonTab,//タブ送りする奴
        CommonButtonLR,//LRの奴
        ButtonStart,//タイトル画面のスタート
        TitleModalOpen,//初回起動時に出るボタン群をパカっと開く時
        Stamp,//ベットリ
        ScrollBar,//スクロールバーの音
        ButtonMinus,//－ボタン
        ButtonPlus,//＋ボタン
        PuzzleCountDown,//開始時カウントダウン
        SkillLaunch,//スキル発動した時
        CellTap,//パズルのセルを通常タップ
        CellTapOnSkillActive,//スキルがアクティブな時にタップ
        PuzzleCellDelete,//一つ消す
        PuzzleCellDeleteOnSkillActive,//スキルがアクティブな時にタップして一個消した時
        ButtonTapSkill,//スキルアイコンをさわって立ち絵がパカっと開いた時
        PuzzleCellFall,//パズルの隙間を埋めに降りてくる
        PuzzleGetScore,//パズル中のスコア獲得
        PuzzleModalClose,//スキルの立ち絵が閉じる時
        PuzzleModalOpen,//スキルの立ち絵が開いた時
        PuzzleModalButton,//スキルの立ち絵の真ん中(スキルを使うボタン？)
        PuzzleFinish,//パズルの終了した時
        PuzzleResultStar,//スターの数
        PuzzleResultScore,//数字のスコア
        PuzzleResultLevelUp,//ゲットスコアのEXPのダダダダダダダっていうの
        PuzzleDramroll,//パズルの結果、完了とか失敗の
        PuzzleExamLaunch,//パズルのフィニッシュの時のチャッカーンって出る奴だよ。
        PuzzleBomb,
        PuzzleChangeStart,
        PuzzleChangeEnd,
        StoryTel,//携帯ゲーム機
        StorySilent,//セリフお喋り終わった瞬間
        StorySelect,//３択の時
        ButtonLock,
    }
    /// <summary>
    /// Some field names differ from the SEType names (ScrollBar reads CommonScrollBar, CellTap
    /// reads PuzzleCellTap); GetAudioClip is the only place that maps one to the other.
    /// </summary>
    [Header("汎用")]
    public AudioClip CommonButtonAccept1;
    public AudioClip CommonButtonAccept2;
    public AudioClip CommonButtonCancel;
    public AudioClip CommonButtonTab;
    public AudioClip CommonButtonLR;
    public AudioClip CommonScrollBar;
    [Header("A タイトル")]
    public AudioClip ButtonStart;
    public AudioClip TitleModalOpen;
    public AudioClip Stamp;
    [Header("C アバター")]
    public AudioClip ButtonMinus;
    public AudioClip ButtonPlus;
    public AudioClip ButtonLock;
    [Header("D パズル")]
    public AudioClip PuzzleCountDown;
    public AudioClip SkillLaunch;
    public AudioClip PuzzleCellTap;
    public AudioClip PuzzleCellTapOnSkillActive;
    public AudioClip PuzzleCellDelete;
    public AudioClip PuzzleCellDeleteOnSkillActive;
    public AudioClip ButtonTapSkill;
    public AudioClip PuzzleModalClose;
    public AudioClip PuzzleModalOpen;
    public AudioClip PuzzleModalButton;
    public AudioClip PuzzleCellFall;
    public AudioClip PuzzleGetScore;
    public AudioClip PuzzleBomb;
    public AudioClip PuzzleChangeStart;
    public AudioClip PuzzleChangeEnd;
    [Header("D パズル(リザルト)")]
    public AudioClip PuzzleFinish;
    public AudioClip PuzzleResultStar;
    public AudioClip PuzzleResultScore;
    public AudioClip PuzzleResultLevelUp;
    public AudioClip PuzzleDramroll;
    public AudioClip PuzzleExamLaunch;
    [Header("E ストーリー")]
    public AudioClip StoryTel;
    public AudioClip StorySilent;
    public AudioClip StorySelect;

    private void Start()
    {
        // The AudioSource must sit on the same GameObject as this component.
        audiosource = GetComponent<AudioSource>();
        // Buttons in each newly activated scene get emitters through this handler; the call below
        // covers the scene already loaded at start.
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
        AttachSEEmitterToAllButton();
    }

    /// <summary>
    /// Static, so every instance shares one source. It may still be null if no instance has run
    /// Start, which is why PlaySE and SetVolume fetch it again.
    /// </summary>
    public static AudioSource audiosource;
    private void Update()
    {
    }

    /// <summary>
    /// SEControllerを取得する。なければ作る;
    /// </summary>
    /// <returns></returns>
    public static SEController GetController()
    {
        if (GameObject.Find("SEController") == null) {
            // Prefabを取ってくる
            SEController controller = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Sound/SEController")).GetComponent<SEController>();
            // Instantiate names the copy "SEController(Clone)", so without this rename the Find
            // above would miss it and a new prefab would be created on every call.
            controller.name = "SEController";
            return controller;
        } else {
            return GameObject.Find("SEController").GetComponent<SEController>();
        }
    }

    /// <summary>
    /// シーン切り替わったら、SE送信するジェネレーターつけなきゃならん。
    /// </summary>
    /// <param name="prevScene"></param>
    /// <param name="nextScene"></param>
    private void OnActiveSceneChanged(Scene prevScene, Scene nextScene) 
    {
        AttachSEEmitterToAllButton();
    }

    /// <summary>
    /// すでにあるボタンとかにSEEmitter
    /// </summary>
    public static void AttachSEEmitterToAllButton()
    {
        // Only the first object named "Canvas" is scanned; buttons under other canvases get
        // emitters only if AttachSEEmitter is called on them directly.
        if (GameObject.Find("Canvas") != null) {
            AttachSEEmitter(GameObject.Find("Canvas").transform);
        }
    }

    /// <summary>
    /// Depth-first walk over the whole subtree, including the root itself; inactive children are
    /// visited too, because enumerating a Transform does not filter by active state.
    /// </summary>
    public static void AttachSEEmitter(Transform parentTransform)
    {
        if (parentTransform.GetComponent<Selectable>() != null) {
            AttachSEEmitterToButton(parentTransform.GetComponent<Selectable>());
        }
        foreach (Transform childTransform in parentTransform) {
            AttachSEEmitter(childTransform);
        }
    }

    private static void AttachSEEmitterToButton(Selectable selectable)
    {
        // An emitter already present is left as it is, so sounds set by hand are not overwritten;
        // one still at None only triggers a warning with its hierarchy path.
        if (selectable.gameObject.GetComponent<SEEmitter>() != null) {
            if ( selectable.gameObject.GetComponent<SEEmitter>().SEType == SEType.None) {
                Debug.LogWarning("SEEmitter_SEType is none.\n" + GetObjectPath(selectable.transform));
            }
            return;
        }
        SEEmitter SE = selectable.gameObject.AddComponent<SEEmitter>();
        // The match is a case-sensitive substring test: "BackButton" or "PopupClose" gets the
        // cancel sound, but "backButton" gets the accept sound.
        if (selectable.name.Contains("Cancel") || selectable.name.Contains("Back") || selectable.name.Contains("Close")) {
            SE.SetClip(SEType.CommonButtonCancel);
            return;
        }
        SE.SetClip(SEType.CommonButtonAccept1);
    }

    /// <summary>
    /// Recurses up to the root, whose null parent returns "", so the path starts with a slash, e.g.
    /// "/Canvas/Panel/OK".
    /// </summary>
    static string GetObjectPath(Transform ObjectTransform)
    {
        if (ObjectTransform != null)
        {
            return GetObjectPath(ObjectTransform.parent) + "/" + ObjectTransform.name;
        }

        return "";
    }

    /// <summary>
    /// SEを再生します。
    /// </summary>
    /// <param name="setype"></param>
    public void PlaySE(SEType setype)
    {
        // None, or any value without a case in GetAudioClip, passes a null clip here.
        PlaySE(GetAudioClip(setype));
    }

    public void PlaySE(AudioClip clip)
    {
        if (audiosource == null) {
            audiosource = GetController().gameObject.GetComponent<AudioSource>();
            Debug.Log(clip.name);
        }
        audiosource.PlayOneShot(clip);
        // Sets the shared source's position to the time GetClipStartTime finds for this clip.
        audiosource.time = GetClipStartTime(clip);
    }

    /// <summary>
    /// se音量を変える
    /// </summary>
    /// <param name="value"></param>
    public void SetVolume(float value)
    {
        if (audiosource == null) {
            audiosource = GetController().gameObject.GetComponent<AudioSource>();
        }
        // Because the source is shared, this volume applies to every sound played through any
        // controller.
        audiosource.volume = value;
    }

    /// <summary>
    /// Returns the time in seconds of the first frame whose first-channel sample is at least 0.03,
    /// or 0 for a null clip or one that never reaches that level.
    /// </summary>
    public static float GetClipStartTime(AudioClip clip) 
    {
        if (clip == null) {
            return 0;
        };

        // The total counts interleaved values: a stereo clip of 1000 frames holds 2000 floats.
        int FileSamples = clip.samples * clip.channels;

        float[] samples = new float[FileSamples];

        clip.GetData(samples, 0);

        int i = 0;

        const float limit = 0.03F;

        // Stepping by the channel count reads only the first channel of each frame. The test is
        // signed, so negative peaks never count, however large they are.
        for (int j = 0; j < FileSamples; j += clip.channels)
        {
            if (!(samples[j] < limit))
            {
                i = j;
                break;
            }
        }

        // i and FileSamples both count interleaved values, so their ratio is a fraction of the
        // clip. For example, a 2 s stereo clip at 44.1 kHz has FileSamples 176400; a first hit at
        // j = 17640 gives 2 * 17640 / 176400 = 0.2 s.
        return clip.length * i / FileSamples;
    }

    /// <summary>
    /// enumからaudioclipを返す。
    /// </summary>
    /// <param name="setype"></param>
    /// <returns></returns>
    public AudioClip GetAudioClip(SEType setype)
    {
        // Each new SEType needs a field and a case here; otherwise it falls to default and returns
        // null.
        switch (setype) {
            case SEType.CommonButtonAccept1:
                return CommonButtonAccept1;
            case SEType.CommonButtonAccept2:
                return CommonButtonAccept2;
            case SEType.CommonButtonCancel:
                return CommonButtonCancel;
            case SEType.CommonButtonTab:
                return CommonButtonTab;
            case SEType.CommonButtonLR:
                return CommonButtonLR;
            case SEType.ButtonStart:
                return ButtonStart;
            case SEType.TitleModalOpen:
                return TitleModalOpen;
            case SEType.Stamp:
                return Stamp;
            case SEType.ScrollBar:
                return CommonScrollBar;
            case SEType.ButtonMinus:
                return ButtonMinus;
            case SEType.ButtonPlus:
                return ButtonPlus;
            case SEType.PuzzleCountDown:
                return PuzzleCountDown;
            case SEType.SkillLaunch:
                return SkillLaunch;
            case SEType.CellTap:
                return PuzzleCellTap;
            case SEType.CellTapOnSkillActive:
                return PuzzleCellTapOnSkillActive;
            case SEType.PuzzleCellDelete:
                return PuzzleCellDelete;
            case SEType.PuzzleCellDeleteOnSkillActive:
                return PuzzleCellDeleteOnSkillActive;
            case SEType.ButtonTapSkill:
                return ButtonTapSkill;
            case SEType.PuzzleModalClose:
                return PuzzleModalClose;
            case SEType.PuzzleModalOpen:
                return PuzzleModalOpen;
            case SEType.PuzzleModalButton:
                return PuzzleModalButton;
            case SEType.PuzzleCellFall:
                return PuzzleCellFall;
            case SEType.PuzzleGetScore:
                return PuzzleGetScore;
            case SEType.PuzzleFinish:
                return PuzzleFinish;
            case SEType.PuzzleResultStar:
                return PuzzleResultStar;
            case SEType.PuzzleResultScore:
                return PuzzleResultScore;
            case SEType.PuzzleResultLevelUp:
                return PuzzleResultLevelUp;
            case SEType.PuzzleDramroll:
                return PuzzleDramroll;
            case SEType.PuzzleExamLaunch:
                return PuzzleExamLaunch;
            case SEType.PuzzleBomb:
                return PuzzleBomb;
            case SEType.PuzzleChangeStart:
                return PuzzleChangeStart;
            case SEType.PuzzleChangeEnd:
                return PuzzleChangeEnd;
            case SEType.StoryTel:
                return StoryTel;
            case SEType.StorySilent:
                return StorySilent;
            case SEType.StorySelect:
                return StorySelect;
            case SEType.ButtonLock:
                return ButtonLock;
            default:
                break;
        }
        return null;
    }

}
