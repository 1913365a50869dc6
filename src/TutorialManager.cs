/*
 * Holds tutorial progress as two PlayerPrefs values, the current step number and a playing flag,
 * and maps each step to the scene to load. Callers set CurrentStep and then call GoNextStep, which
 * reads the stored step back and picks a scene. Confirm shows a two-button modal built from a
 * Resources prefab. The step constants skip 2.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    
    //0≒||セットアップからチュートリアル|||
    public const int SetupBegin = 0;
    public const int SetupEnd = 1;
    //0≒||ガチャ前のチュートリアルチュートリアル|||
    public const int Scenario001 = 3;
    //0≒||ガチャを回して；；；|||
    //4への遷移はガチャからのみ
    public const int Gacha = 4;
    //>0≒||ガチャ後のチュートリアルチュートリアル|||
    public const int Scenario002 = 5;
    public const int Scenario003 = 6;
    //>0≒||PlayDataを作成|||
    public const int ScenarioDone = 7;
    //>0≒||最初のパズル|||
    public const int PuzzleStart = 8;
    //>0≒||スキルチュートリアル|||
    public const int Skill = 9;
    
    //0≒||これにて晴れて自由の身の迎え|||
    public const int Last = 10;

    public class TutorialStep
    {
        public int Step;
        public string SceneName;
        public string Target;
        public string Message;
    }

    public static int[] TutorialChars =
        {
            2,1,4,3,5,3,2,4,4,2,5,1,4,1,3,5,2,4,3,4,5,4,1,2,1,5,1,1,4,1,2,3,3,4,1,4,3,5,4,2,2,5,1,5,2,2,3,5,1,2,3,2,3,4,
            5,2,5,1,2,4,1,5,3,1,3,3,4,4,4,4,4,4,4,4,1,1,1,1,1,1,1,3,3,3,2,3,3,3,2,2,2,2,2,2,2,2
        };
    
    /// <summary>
    /// 現在のチュートリアルステップ
    /// </summary>
    public static int CurrentStep
    {
        get
        {
            // Defaults to 0, which equals SetupBegin, so a fresh install starts from the
            // beginning.
            return PlayerPrefs.GetInt("TutorialStep", 0);
        }
        set
        {
            // No PlayerPrefs.Save is called here, so writing to disk follows Unity's own saving of
            // PlayerPrefs.
            PlayerPrefs.SetInt("TutorialStep",value);
        }
    }
    
    /// <summary>
    /// チュートリアルを実行中か？
    /// </summary>
    public static bool IsPlaying
    {
        get
        {
            // Defaults to true when never set, so a new install counts as playing the tutorial.
            return PlayerPrefs.GetInt("IsPlayingTutorial", 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("IsPlayingTutorial", value ? (1):(0));
        }
    }
    
    void Start(){
    }
    
    void Update(){
    }

    public static void GoNextStep(){
        // Example: step 8 (PuzzleStart) sets puzzle 1 and force-loads scene D-01; step 2, 9
        // (Skill), 10 (Last) and any other value fall to default and open Home.
        switch(CurrentStep){
            case SetupBegin:
            case SetupEnd:
                 SceneDirector.ShowTutorialScene();
                 break;
            case Scenario001:
                SceneDirector.ShowTutorialScene();
                break;
            case Gacha:
                SceneDirector.ShowHomeScene();
                break;
            case Scenario002:
            case Scenario003:
                SceneDirector.ShowHomeScene();
                break;
            case ScenarioDone:
                ScenarioSelectController.mapID = "1";
                SceneDirector.ShowScenarioSelectScene();
                break;
            case PuzzleStart:
                PuzzleDataController.puzzleID = 1;
                SceneDirector.LoadScene(new SceneDirector.Scene("D-01") { forceLoad = true });
                
                break;
            default:
                SceneDirector.ShowHomeScene();
                break;
        }
    }
    
    public static void Confirm(string msg, string y, string n, UnityEngine.Events.UnityAction yAction, UnityEngine.Events.UnityAction nAction)
    {
        // Each call instantiates a fresh Y01a modal from Resources; the prefab must carry
        // Modal.ModalController, which receives the message, both button labels and both actions.
        var g = Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject;
        g.GetComponent<Modal.ModalController>().Initialize(msg, y, n,yAction,nAction);
    }
}
