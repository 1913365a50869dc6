/*
 * Drives the mini-game entry screen: it masks the screen, loads the mini-game list, and then
 * either starts a game directly or, in debug mode, shows a button for each game. Starting a game
 * sends the start request and then loads the game scene. The two static flags are read once by the
 * initialization and then reset, so each one affects a single entry to this screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiniGameReadyController : MonoBehaviour
{
    [SerializeField]
    private Transform content = default;
    [SerializeField]
    private Button startButton = default;
    [SerializeField]
    private Text stageText = default;
    [SerializeField]
    private Image stageImage = default;

    public static bool isIDSelectMode = false;
    public static bool isDebugMode = false;


    // Start is called before the first frame update
    void Start()
    {
        SceneDirector.Mask();
        StartCoroutine(IInitialize());
    }

    private void Initialize()
    {
        StartCoroutine(IInitialize());
    }

    private IEnumerator IInitialize()
    {
        var col = MiniGameDataController.GetController().IPeepListAPI(() => Initialize());
        yield return StartCoroutine(col);

        // Nothing further runs unless the list call reports success.
        if (MiniGameDataController.result_PeepList.status != (int)APIResponseStatus.Success)
        {
            yield break;
        }

        // ID-select mode starts with whatever minigameID was set before entering; the default path
        // forces id 0.
        if (isIDSelectMode)
        {
            OnClickGameStart();
        }
        else
        {
            if (isDebugMode)
            {
                InitializeIcons(MiniGameDataController.result_PeepList.response.peep);
                // Waits one frame after building the buttons before fading in.
                yield return null;
                SceneDirector.FadeIn(() => { });
                SEController.AttachSEEmitterToAllButton();
            }
            else
            {
                MiniGameDataController.minigameID = 0;
                OnClickGameStart();
            }
        }
        isDebugMode = false;
        isIDSelectMode = false;
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void InitializeIcons(MiniGameDataController.Peep[] peeps)
    {
        // The first child of content serves as the template; it is cloned once per game, then
        // detached and destroyed so only the clones remain for the slide-in animation.
        GameObject buttonPrefab = content.GetChild(0).gameObject;

        for(int i = 0; i < peeps.Length; i++)
        {
            // Declared inside the loop so each click handler captures its own game rather than the
            // last one.
            MiniGameDataController.Peep peep = peeps[i];

            GameObject button = Instantiate(buttonPrefab, Vector3.zero, Quaternion.Euler(0, 0, 0), content);

            Button b = button.GetComponent<Button>();
            // Drops any click handlers cloned from the template before adding this game's handler.
            b.onClick.RemoveAllListeners();

            Image bannerimg = button.transform.Find("Mask/Banner").GetComponent<Image>();
            DownloadManager.GetManager().GetTexture(bannerimg, "MinigameBanner", peep.file_id_banner + "", "", () =>
            {
                bannerimg.SetNativeSize();
                bannerimg.color = new Color(1, 1, 1, 1);
            });
            b.onClick.AddListener(() =>
            {
                MiniGameDataController.minigameID = peep.id;
                OnClickGameStart();
            });
            button.transform.Find("Text").GetComponent<Text>().text = peep.name;
            button.transform.Find("Cost/Text").GetComponent<Text>().text = "消費MP: deleted";
        }

        buttonPrefab.transform.SetParent(null);
        Destroy(buttonPrefab.gameObject);
        content.GetComponent<UIElementSlideInController>().StartSlideInAnimation();
    }

    /// <summary>
    /// 戻るボタンが押された
    /// </summary>
    public void OnClickBack()
    {
        SceneDirector.ShowHomeScene();
    }

    public void OnClickGameStart()
    {
        StartCoroutine(IOnClickGameStart());
    }

    public IEnumerator IOnClickGameStart()
    {
        var col = MiniGameDataController.GetController().IPeepStartAPI();
        yield return StartCoroutine(col);

        var res = MiniGameDataController.result_PeepStart.response;

        // Runs only after the start request completes, so result_PeepStart and peep are filled
        // before the scene changes.
        SceneDirector.DoLoadScene(new SceneDirector.Scene("G-02"), false);
    }
}
