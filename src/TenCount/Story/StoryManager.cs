/*
 * Drives a story scene. Start shows a loading screen, masks the scene and plays the static
 * _scenarioText. Play joins that text after the Sub text resource and hands the result to a script
 * Context bound to a StoryModule for this manager. Each frame, Update executes the script only
 * while nothing is waiting and the FileLoader reports ready; each such frame also hides the
 * loading screen and fades the scene in. Script commands pause execution through WaitClick, a
 * message still printing, or WaitAnimate with active tweens, and OnClick releases those waits.
 * When the script ends or Skip is chosen, End invokes the static _endAction.
 */
using System.Collections;
using DG.Tweening;
using Norvivel;
using Norvivel.AnimaScript;
using TenCount.Story;
using TenCount.Story.Menu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TenCount.Story
{
    public class StoryManager : MonoBehaviour
    {
        /// <summary>
        /// _scenarioText must already hold the script when Start runs, because Start passes it
        /// straight to Play. _endAction is read only in End.
        /// </summary>
        public static UnityAction _endAction = null;
        public static string _scenarioText;
        public static LoadScreenController loadScreen = null;

        private Context _scriptContext = null;

        /// <summary>
        /// Looks the component up on every access, so FileLoader must sit on the same GameObject as
        /// this manager.
        /// </summary>
        public FileLoader FileLoader => GetComponent<FileLoader>();
        public Message Message = null;
        public NextArrow NextArrow = null;
        public NameBox NameBox = null;
        public System.Collections.Generic.List<RawImage> Layers = null;
        public GameObject LayerGroup = null;
        public RawImage ScreenLayer = null;
        [SerializeField]
        Texture2D Transparent = null;
        public LogView LogView = null;
        [SerializeField]
        GameObject Menu = null;
        [SerializeField]
        GameObject MessageBox = null;
        public AudioSource[] AudioSources = null;


        /// <summary>
        /// _waitClick blocks execution until OnClick clears it. _waitAnim blocks only while a layer
        /// tween is still running. _onEndCalled stops Update from calling End again.
        /// </summary>
        private bool _waitClick = false;
        private bool _waitAnim = false;
        private bool _onEndCalled = false;

        void Start()
        {
            loadScreen = LoadScreenController.Show();
            // Sorting order -1 draws the loading canvas behind canvases that use the default order
            // 0.
            loadScreen.transform.Find("LoadCanvas").GetComponent<Canvas>().sortingOrder = -1;
            SceneDirector.Mask();
            Debug.Log("<color=orange>ReproTracked:ストーリー開始</color>");
            Repro.Track("ストーリー_【タップ】ストーリー開始");
            Repro.SetIntUserProfile("経験有無_ストーリー", 1);
            Play(_scenarioText);
        }

        void Update()
        {
            if (!IsWaiting() && FileLoader.IsReady())
            {
                if (loadScreen != null)
                {
                    loadScreen.Hide();
                    SceneDirector.FadeIn();
                }
                // Execute runs until a command yields. Message, Wait, and Layer or Screen without
                // noblock yield, so later frames reach this line only after IsWaiting turns false.
                _scriptContext.Execute();
            }
            // Checked every frame, even while waiting, so End runs on the first frame the script
            // reports it has finished.
            if (_onEndCalled == false && _scriptContext.IsEnd())
            {
                End();
            }
        }

        public void End()
        {
            _onEndCalled = true;
            if (_endAction != null)
            {
                _endAction();
            }
        }

        public void Clear()
        {
            Message.Clear();
            Message.Hide();
            NextArrow.Hide();
            NameBox.Hide();
            foreach (var layer in Layers)
            {
                ClearLayer(layer, true);
            }
            ClearLayer(ScreenLayer, false);
            _waitClick = false;
            // Clearing this flag lets a new Play reach End again.
            _onEndCalled = false;
        }

        public void ClearLayer(RawImage layer, bool isTransparent)
        {
            // Character layers get the Transparent texture. The screen layer gets null, which a
            // RawImage draws as a plain rectangle in its color.
            layer.texture = isTransparent ? Transparent : null;
            layer.rectTransform.anchoredPosition = Vector2.zero;
            layer.rectTransform.localScale = Vector2.one;
            layer.rectTransform.localRotation = Quaternion.identity;
            layer.color = Color.white;
        }

        public void Play(string script)
        {
            Clear();
            // シナリオ設定
            _scriptContext = new Context();
            _scriptContext.LoadModule(new StoryModule(this));
            // The Sub resource text is placed in front of the scenario, and both are set as one
            // script.
            var subScriptAsset = Resources.Load<TextAsset>("Sub");
            var subScript = subScriptAsset.text;
            _scriptContext.Clear();
            _scriptContext.SetScript(
                $"{subScript}"
                + $"{script}",
                null);
            // Update does not execute the script until FileLoader.IsReady returns true.
            FileLoader.Prefetch(_scriptContext);
        }

        public bool IsWaiting()
        {
            // A message that is still printing blocks even without a wait command. The animation
            // wait only counts while _waitAnim is set.
            return _waitClick
                || Message.IsProgress()
                || (_waitAnim && IsTweening());
        }

        public bool IsTweening()
        {
            foreach (var layer in Layers)
            {
                if (DOTween.IsTweening(layer))
                {
                    return true;
                }
            }
            if (DOTween.IsTweening(ScreenLayer))
            {
                return true;
            }
            // No layer or screen tween is running, so the animation wait is cleared here rather
            // than by a separate call.
            _waitAnim = false;
            return false;
        }

        public void WaitClick()
        {
            _waitClick = true;
            NextArrow.Show();
        }

        public void WaitAnimate()
        {
            _waitAnim = true;
        }

        public void ShowMenu()
        {
            Menu.SetActive(true);
            MessageBox.SetActive(true);
        }

        public void HideMenu()
        {
            Menu.SetActive(false);
            MessageBox.SetActive(false);
        }

        public void OnClick()
        {
            // While the menu is hidden, a click only brings the menu and message box back and does
            // not advance the story.
            if (!Menu.activeSelf)
            {
                ShowMenu();
                return;
            }
            // メッセージ中ならテキストを全部表示する
            if (Message.IsProgress())
            {
                // The click stops after flushing, so the same click never also clears a pending
                // click wait.
                Message.Flush();
                return;
            }
            // 次へ矢印が出ていたらクリック待ちを止める
            if (_waitClick)
            {
                _waitClick = false;
                NextArrow.Hide();
                Message.FlushEnd();
            }
        }

        public void OnClickMenuLog()
        {
            LogView.gameObject.SetActive(true);
        }

        public void OnClickMenuSkip()
        {
            // End sets _onEndCalled, so Update will not call End again when the script later
            // finishes.
            End();
        }

        public void OnClickMenuHide()
        {
            HideMenu();
        }

        public void OnClickCloseLog()
        {
            LogView.gameObject.SetActive(false);
        }

        public void OnClickMenuShare()
        {
            StartCoroutine(IOnClickMenuShare());
        }

        IEnumerator IOnClickMenuShare()
        {
            // The menu is hidden during sharing and shown again when the share coroutine
            // completes.
            Menu.SetActive(false);
            yield return StartCoroutine(SocialConnectorController.GetSocialConnectorController().IShare(true));
            Menu.SetActive(true);
        }

        /// <summary>
        /// Channel 0 loops BGM. Channel 1 is SE, played with PlayOneShot so overlapping effects are
        /// not cut off. Channel 2 is voice, which Play restarts. Any other channel does nothing.
        /// </summary>
        public void PlayAudio(int ch, AudioClip audioClip, float volume = 0.5f)
        {
            switch (ch)
            {
                case 0: // BGM
                    AudioSources[0].clip = audioClip;
                    AudioSources[0].loop = true;
                    AudioSources[0].volume = volume;
                    AudioSources[0].Play();
                    break;
                case 1: // SE
                    AudioSources[1].clip = audioClip;
                    AudioSources[1].loop = false;
                    AudioSources[1].volume = volume;
                    AudioSources[1].PlayOneShot(audioClip);
                    break;
                case 2: // VOICE
                    AudioSources[2].clip = audioClip;
                    AudioSources[2].loop = false;
                    AudioSources[2].volume = volume;
                    AudioSources[2].Play();
                    break;
            }
        }
    }
}
