/*
 * Drives the title screen. Awake picks one background at random and shows only it, takes its
 * TapToStart image, hides the menu modal, fades the scene in, applies saved settings, starts a
 * blinking prompt and shows the app version. OnClickStart routes the tap to the tutorial, the
 * transfer dialog or the home scene, based on the stored device ID, the zero-mode flag and
 * TutorialManager's persisted step and playing flag. Other handlers open the menu, support, cache
 * clearing and sharing; debug builds also bind keys that reset the device ID and the tutorial
 * state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Modal;
using UnityEngine;
using UnityEngine.UI;


public class TitleController : MonoBehaviour
{
    //Modal
    [SerializeField] private ModalController MenuModal;
    [SerializeField] private RectTransform ContactWindow;


    //XH
    [SerializeField] private RectTransform XH01_Top;
    [SerializeField] private RectTransform XH02_Policy;
    [SerializeField] private RectTransform XH03_Contact;
    public Text VersionText;

    [SerializeField] private List<GameObject> TitleBackgroundImages = new List<GameObject>();
    
    private Rect canvasrect;

    private float time = 0.3f;

    private Image titleimg;
    private Image startimg;
    
    void Awake()
    {
        // Random.Range with int arguments excludes the upper bound, so index is 0..Count-1; the
        // list needs at least one entry, since tf is dereferenced below.
        int index = UnityEngine.Random.Range(0, TitleBackgroundImages.Count);
        Transform tf = null;
        for (int i = 0; i < TitleBackgroundImages.Count; i ++)
        {
            GameObject background = TitleBackgroundImages[i];
            background.SetActive(i == index);
            if (i == index)
            {
                tf = background.transform;
            }
        }
        // The chosen background must have a direct child named TapToStart carrying an Image.
        startimg = tf.transform.Find("TapToStart").GetComponent<Image>();
        
        
        
        
        canvasrect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;

        MenuModal.gameObject.SetActive(false);
        
        
        SceneDirector.FadeIn();
        
        FileIOController.SaveDataToPersistentDataPath("testdata","hogehoge");

        LoadSettingEnvironment();

        // Prompt chain: alpha snaps to 0, after 2 s fades to 1 over 2 s, then loops without end
        // between 1 and 0.5 each second with yoyo easing.
        startimg.DOFade(0f, 0f).OnComplete(() =>
        {
            startimg.DOFade(1f, 2f).SetDelay(2f).OnComplete(() =>
            {
                startimg.DOFade(0.5f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            });
        });
        
        VersionText.text = "version " + Application.version;
    }
    
    void Update()
    {
        // Debug builds only: Space deletes the stored device ID, and T resets the tutorial to
        // SetupBegin with IsPlaying false.
        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                APIManager.DeleteDeviceID();
            }
            if (Input.GetKeyDown(KeyCode.T))
            {
                TutorialManager.CurrentStep = TutorialManager.SetupBegin;
                TutorialManager.IsPlaying = false;
            }
        }
    }

    private void LoadSettingEnvironment()
    {
        // Stored settings are loaded and applied at once, before the prompt animation is set up.
        SettingController.UpdateEnvironment(SettingController.LoadSetting());
    }
    
    

    public void OnClickStart()
    {
        Debug.Log("DeviceID set = " + !string.IsNullOrEmpty(APIManager.GetDeviceID()));
        // Zero mode skips the start/transfer prompt: without a device ID the tutorial scene opens
        // directly, with IsPlaying false and the step at SetupBegin; with one, Home opens.
        if (ZeroModeController.isZeroMode)
        {
            if (string.IsNullOrEmpty(APIManager.GetDeviceID()))
            {
                TutorialManager.IsPlaying = false;
                TutorialManager.CurrentStep = TutorialManager.SetupBegin;
                
                SceneDirector.ShowTutorialScene();
                return;
            }

            Debug.Log("DeviceAddAPI");
            SceneDirector.ShowHomeScene();
        }
        else
        {
            // Outside zero mode, a missing device ID or a step still at SetupBegin restarts the
            // tutorial as playing and shows the start/transfer confirm.
            if(string.IsNullOrEmpty(APIManager.GetDeviceID()) || TutorialManager.CurrentStep == TutorialManager.SetupBegin)
            {
                TutorialManager.IsPlaying = true;
                TutorialManager.CurrentStep = TutorialManager.SetupBegin;
                OnStartTutorial();
            }
            else
            {
                // Reached with a device ID and a step past SetupBegin: a tutorial still playing
                // resumes at its stored step through GoNextStep (step 7 opens scenario select for
                // map 1), while a finished one goes Home.
                if (TutorialManager.IsPlaying == true)
                {
                    if (TutorialManager.CurrentStep == TutorialManager.SetupBegin)
                    {
                        OnStartTutorial();
                    }
                    else
                    {
                        TutorialManager.GoNextStep();
                    }
                }
                else
                {
                    Debug.Log("DeviceGetAPI");
                    SceneDirector.ShowHomeScene();                
                }
            }
        }
    }

    public void OnStartTutorial()
    {
        // The first button opens the tutorial scene; the second opens data transfer through
        // OnClickTransfer.
        TutorialManager.Confirm(
            "テンカウント for App reactへようこそ！\n" +
            "新しくゲームを始めるには『はじめから』\n" +
            "引継ぎコードの発行を行っている場合は\n" +
            "『引継ぎ』からデータ引継ぎを行えます",
            "はじめから",
            "引継ぎ",
            () =>
            {
                SceneDirector.ShowTutorialScene();
            },
            () =>
            {
                OnClickTransfer();
            });
    }

    // 押したときの処理
    public void OnClickTransfer()
    {
        // Needs an OptionTopController on this same GameObject.
        GetComponent<OptionTopController>().OnClickDataTransfer();
    }

    public void OnClickMenu()
    {
        MenuModal.GetComponent<ModalController>().Initialize();
    }

    public void OnClickCacheClear()
    {
        SettingController.DoCacheClear();
    }

    public void OnClickSupportOpen()
    {
        // Each click loads and instantiates a new XH01 modal from Resources, so repeated clicks
        // make separate instances; the prefab must carry a ContactController.
        var g = Instantiate(Resources.Load("Common/Prefabs/Modal/XH01")) as GameObject;
        g.GetComponent<ContactController>().Initialize();

    }


    public void OnClickShare()
    {
        // IShare runs as a coroutine owned by this MonoBehaviour, so it stops if the title object
        // is destroyed or deactivated.
        StartCoroutine(SocialConnectorController.GetSocialConnectorController().IShare());
    }
}
