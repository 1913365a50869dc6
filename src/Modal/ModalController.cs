/*
 * Shows a confirmation-style dialog that slides in from above the screen over a dimmed backdrop
 * and slides back out when a button is pressed. Callers load a prefab with CreateModalObject and
 * then call one of the Initialize overloads, all of which end in the six-argument one. That
 * overload finds child objects through the virtual InitializePath, reparents the dialog onto the
 * top canvas, stores the accept and cancel callbacks, wires the buttons and calls ShowModal. A
 * click runs the stored callback and then, unless the matching hide-cancel flag is set, calls
 * HideModal, which slides the panel to the canvas height and then destroys or deactivates the
 * object. Subclasses override InitializePath to find their extra children and call an Initialize
 * overload before filling them.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Modal
{
    public class ModalController : MonoBehaviour
    {
        /// <summary>
        /// Duration in seconds of the slide and fade tweens in ShowModal and HideModal.
        /// </summary>
        public float time = 0.3f;
        public RectTransform modalRect;

        /// <summary>
        /// When true, HideModal only deactivates the object, so it can be shown again with another
        /// Initialize call. When false, the object is destroyed once the slide-out ends.
        /// </summary>
        public bool leaveModalWhenClose;

        //ステータス
        Text modalText;

        public Button cancelButton;         //いいえ 「いいえ」
        public Button acceptButton;         //はい　「はい」

        public Image backgroundImage;

        /// <summary>
        /// Resting y of the panel, recorded on the first Initialize. The value -1 marks it as not
        /// yet recorded.
        /// </summary>
        private float originalY = -1f;

        /// <summary>
        /// OutExpo makes the slide-in start fast and settle slowly; InExpo makes the slide-out
        /// start slowly and leave fast.
        /// </summary>
        private Ease inease = Ease.OutExpo;
        private Ease outease = Ease.InExpo;

        /// <summary>
        /// Font size applied to both button labels in InitializePath.
        /// </summary>
        private int fontsize = 36;

        /// <summary>
        /// When either flag is true, the click runs its callback but leaves the window open.
        /// Initialize can raise the accept flag to true from its last argument but never lowers it,
        /// so once set it stays set for later calls on the same object.
        /// </summary>
        public bool isWindowHideCancelOnAccept;     //acceptでウィンドウを消さない　画像赤ランプとかの演出を見せる
        public bool isWindowHideCancelOnCancel;

        /// <summary>
        /// Both callbacks are replaced on every Initialize, so a reused dialog does not keep the
        /// previous caller's actions.
        /// </summary>
        public UnityAction cancelAction;        //CancelButtonを押下時に入れるアクション
        public UnityAction acceptAction;        //AcceptButtonを押下時に入れるアクション

        /// <summary>
        /// Rect of the object named Canvas, read at the end of the first frame after Start. Until
        /// then it holds a zero rect. HideModal uses its height as the slide-out target.
        /// </summary>
        Rect canvasrect;

        // Start is called before the first frame update
        public void Start()
        {
            SEController.AttachSEEmitter(transform);

            // Runs as a coroutine so the canvas size is read only after waiting for the end of the
            // frame.
            StartCoroutine(InitializeCanvasRect());
        }

        IEnumerator InitializeCanvasRect()
        {
            yield return new WaitForEndOfFrame();   
            canvasrect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        /// <summary>
        /// Passing false for the accept hide flag never changes it, because the six-argument
        /// overload only copies the argument while the flag is still false.
        /// </summary>
        public virtual void Initialize(string modaltext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel)
        {
            Initialize(modaltext,accepttext,canceltext,accept,cancel,false);
        }

        /// <summary>
        /// Both arguments default to null, so Initialize() shows the dialog with its existing texts
        /// and no callbacks, and a tap on the backdrop closes it.
        /// </summary>
        public void Initialize(string modaltext = null, string accepttext = null)
        {
            Initialize(modaltext, accepttext, null, null, null);
        }

        public void Initialize(string modaltext, string accepttext, string canceltext, UnityAction accept)
        {
            Initialize(modaltext, accepttext, canceltext, accept, null);
        }

        public void Initialize(string modaltext, string accepttext, UnityAction accept)
        {
            Initialize(modaltext, accepttext, null, accept, null, false);
        }

        //isWindowHideCancelThenAcceptはcancel window開いてるときacceptでwindow消したいかどうか
        public virtual void Initialize(string modaltext,string accepttext,string canceltext,UnityAction accept,UnityAction cancel,bool isWindowHideCancelThenAccept)
        { 
            // InitializePath must run first: it fills modalRect and the button fields used below,
            // and a subclass override uses it to find its own children.
            InitializePath();
            InitializePosition();

            gameObject.SetActive(true);

            // Only the first call records the y. On a reused dialog, HideModal has left the panel
            // at the canvas height, and reading it again would make that the resting spot.
            if (originalY == -1)
            {
                originalY = modalRect.anchoredPosition.y;
            }

            var pos = GetComponent<RectTransform>().localPosition;
            // ParameterCheckDialog and ShopModal overwrite this z after their call to Initialize.
            pos.z = -200;
            GetComponent<RectTransform>().localPosition = pos;

            acceptAction = null;
            cancelAction = null;

            acceptAction = accept;
            cancelAction = cancel;
            if(!isWindowHideCancelOnAccept)
            {
                isWindowHideCancelOnAccept = isWindowHideCancelThenAccept;
            }
            
            if (acceptButton != null)
            {
                // Listeners are cleared first so that repeated Initialize calls leave exactly one
                // handler per button.
                acceptButton.onClick.RemoveAllListeners();

                acceptButton.onClick.AddListener(OnClickAccept);


            }
            if (cancelButton != null)
            {
                cancelButton.onClick.RemoveAllListeners();

                cancelButton.onClick.AddListener(OnClickCancel);
            }

            // A null or empty text keeps whatever the text component already shows. Likewise, a
            // null label below keeps the button's existing label.
            if (string.IsNullOrEmpty(modaltext) == false && modalText != null)
            {
                modalText.text = modaltext;
            }
            if (acceptButton != null && accepttext != null && acceptButton.transform.Find("Text") != null)
            {
                acceptButton.transform.Find("Text").GetComponent<Text>().text = accepttext;
            }
            if (cancelButton != null && canceltext != null)
            {
                cancelButton.transform.Find("Text").GetComponent<Text>().text = canceltext;
            }

            //ボタンが設定されていない時は親へのタッチでキャンセル
            if (cancel == null && accept == null && backgroundImage != null && backgroundImage.GetComponent<Button>() == null)
            {
                // The GetComponent check above keeps repeated calls from adding a second Button to
                // the backdrop. With no cancel callback, OnClickCancel only hides the dialog.
                backgroundImage.gameObject.AddComponent<Button>().onClick.AddListener(OnClickCancel);
            }

            // モーダル出現
            ShowModal();
        }

        /// <summary>
        /// Each group tries several child paths in order. The first path is taken whenever it
        /// exists, replacing any value already in the field. The later paths are used only while
        /// the field is still null, so a value set in the inspector survives when the first path is
        /// missing.
        /// </summary>
        public virtual void InitializePath()
        {
            // 紐付け確認
            if (transform.Find("Modal/Text") != null)
            {
                modalText = transform.Find("Modal/Text").GetComponent<Text>();
            }
            else if (modalText == null && transform.Find("Modal/ModalText") != null)
            {
                modalText = transform.Find("Modal/ModalText").GetComponent<Text>();
            }
            //タイトルでタイトルの場合
            else if (modalText == null && transform.Find("Modal/Title") != null)
            {
                modalText = transform.Find("Modal/Title").GetComponent<Text>();
            }
            //TextMeshProの名かい仕様のため、Backgroundの下にTextがエンジニア側で勝手に追加されたので
            else if(modalText == null && transform.Find("Modal/Background/Text") != null)
            {
                modalText = transform.Find("Modal/Background/Text").GetComponent<Text>();
            }

            if (transform.Find("Modal/Buttons/Button_Cancel") != null)
            {
                cancelButton = transform.Find("Modal/Buttons/Button_Cancel").GetComponent<Button>();
            }
            else if (cancelButton == null && transform.Find("Button_Cancel") != null)
            {
                cancelButton = transform.Find("Button_Cancel").GetComponent<Button>();
            }
            else if (cancelButton == null && transform.Find("Modal/Button_Close") != null)
            {
                cancelButton = transform.Find("Modal/Button_Close").GetComponent<Button>();
            }
            //テキストが名前がクローズになったので対応
            else if (cancelButton == null && transform.Find("Button_Close") != null)
            {
                cancelButton = transform.Find("Button_Close").GetComponent<Button>();
            }

            if (transform.Find("Modal/Buttons/Button_Accept") != null)
            {
                acceptButton = transform.Find("Modal/Buttons/Button_Accept").GetComponent<Button>();
            }
            else if (acceptButton == null && transform.Find("Button_Accept") != null)
            {
                acceptButton = transform.Find("Button_Accept").GetComponent<Button>();

            }
            else if (acceptButton == null && transform.Find("Modal/Button_Accept") != null)
            {
                acceptButton = transform.Find("Modal/Button_Accept").GetComponent<Button>();
            }

            if (transform.Find("Background") != null)
            {
                // Background and Modal replace their fields whenever found; if they are missing,
                // the inspector values stay.
                backgroundImage = transform.Find("Background").GetComponent<Image>();
            }

            if(transform.Find("Modal")!=null)
            {
                modalRect = transform.Find("Modal").GetComponent<RectTransform>();
            }

            if (acceptButton != null && acceptButton.transform.Find("Text") != null)
            {
                // Both button labels get fontsize; a button without a Text child keeps its own
                // size.
                acceptButton.transform.Find("Text").GetComponent<Text>().fontSize = fontsize;
            }
            if (cancelButton != null && cancelButton.transform.Find("Text") != null)
            {
                cancelButton.transform.Find("Text").GetComponent<Text>().fontSize = fontsize;
            }
        }
        public void InitializePosition()
        {
            // SetParent keeps the world transform by default, which can leave a non-unit local
            // scale under the new canvas, so the scale is reset right after.
            transform.SetParent(SceneDirector.GetTopCanvas().transform);
            transform.localScale = new Vector3(1f, 1f, 1f);

            RectTransform rect = GetComponent<RectTransform>();
            //marginを0にして親と同じサイズにする
            rect.offsetMin = Vector2.zero;
            // Zero offsets match the parent's size only when the anchors span the parent; the
            // anchors are left as the prefab set them.
            rect.offsetMax = Vector2.zero;
        }



        public void ShowModal()
        {
            if (backgroundImage != null)
            {
                // The backdrop starts fully transparent with no sprite and fades to
                // GetBackgroundAlpha. raycastTarget stays on, so it catches taps meant for the UI
                // behind it until HideModal's completion turns it off.
                backgroundImage.sprite = null;
                backgroundImage.color = new Color(0, 0, 0, 0);

                backgroundImage.raycastTarget = true;
                if (GameObject.Find("Load") != null)
                {
                    //ローディング中にモーダル出しても、怒涛の限りにアニメーションしないようにする
                    backgroundImage.DOFade(GetBackgroundAlpha(), 0).SetUpdate(true);
                }
                else
                {
                    // SetUpdate(true) makes these tweens use unscaled time, so they still play
                    // when Time.timeScale is 0.
                    backgroundImage.DOFade(GetBackgroundAlpha(), time).SetUpdate(true);
                }
            }

            // 位置調整
            modalRect.anchoredPosition = new Vector2(0f, Screen.height);

            // The zero-length tween repeats the jump to one screen height above the anchor. The
            // second tween then slides the panel down to originalY over time seconds.
            modalRect.DOAnchorPosY(Screen.height, 0, false).SetUpdate(true);
            modalRect.DOAnchorPosY(originalY, time, false).SetEase(inease).SetUpdate(true);

            // As the last sibling, the dialog draws above the other children of the top canvas and
            // receives clicks before them.
            transform.SetAsLastSibling();
        }

        public virtual void HideModal()
        {
            if (backgroundImage != null)
            {
                backgroundImage.DOFade(0, time).SetUpdate(true);
            }

            // The completion callback runs only after the slide-out ends, so the backdrop keeps
            // blocking taps while the panel is leaving.
            modalRect.DOAnchorPosY(canvasrect.height, time, false).SetEase(outease).SetUpdate(true).OnComplete(()=> {
                if(backgroundImage!=null)
                {
                    backgroundImage.raycastTarget = false;
                }

                if (leaveModalWhenClose == false)
                {
                    Destroy(gameObject);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            });
        }

        //キャンセルボタン
        void OnClickCancel()
        {
            // The callback runs before HideModal starts, while the dialog is still in place.
            if (cancelAction != null)
            {
                cancelAction();
            }

            if(!isWindowHideCancelOnCancel)
            {
                HideModal();
            }
        }

        //acceptボタン
        public void OnClickAccept()
        {
            if (acceptAction != null)
            {
                acceptAction();
            }

            if(!isWindowHideCancelOnAccept)
            {
                HideModal();
            }
        }

        /// <summary>
        /// 180 out of 255, about 0.71 alpha, for the dimmed backdrop that ShowModal fades to.
        /// </summary>
        public static float GetBackgroundAlpha()
        {
            return 180f / 255f;
        }

        public static GameObject CreateModalObject(string name)
        {
            // The path is Common/Prefabs/Modal/ followed by name under a Resources folder. The
            // caller then calls an Initialize overload on the new instance's controller.
            return Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/" + name));
        }
    }
}
