/*
 * Edits the game settings with live preview, then commits or cancels them. The settings are stored
 * as JSON in PlayerPrefs under one key. InitializePath loads them twice into two static objects:
 * one kept as the starting point and one edited by the control handlers. Every handler writes into
 * the edited copy and calls UpdateEnvironment, so a change applies at once. OK saves the edited
 * copy; Cancel reapplies the starting copy without saving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    public class SettingController : ModalController
    {
        private Button defaultXF02a;
        private Button defaultXF02b;
        private Button defaultXF02c;
        private Slider sliderBGM;
        private Slider sliderSE;
        private Slider sliderVoice;
        private Toggle performanceHigh;
        private Toggle performanceLow;
        private Toggle backgroundstagingOn;
        private Toggle backgroundstagingOff;
        private Button downloadresources;
        private Button cacheclear;
        private Text sampletext;
        private Toggle textSlow;
        private Toggle textNormal;
        private Toggle textFast;
        private Toggle textImmediate;
        private Toggle pushOn;
        private Toggle pushOff;

        /// <summary>
        /// Marked Serializable with public fields so that JsonUtility can convert it to and from
        /// the saved text.
        /// </summary>
        [System.Serializable]
        public class GameSetting
        {
            //BGMの音量
            public float volumeBGM;
            //SEの音量
            public float volumeSE;
            //ボイスの音量
            public float volumeVoice;
            //処理能力優先の場合はTrue、そうでない場合はFalse
            public bool isHighPerformance;
            //背景描画の場合はTrue、固定の場合はFalse
            public bool isShowBackground;
            //テキスト速度（0:遅い、1:通常、2:速い、3:即表示）
            public int textspeed;
            //プッシュ通知を許可する場合はTrue、そうでない場合はFalse
            public bool isEnablePushNotification;
        }
        //開始時の設定
        private static GameSetting startSetting;
        //現在の設定
        private static GameSetting currentSetting;

        public void Initialize()
        {
            // Through the base dialog, OK runs OnClickSave and Cancel runs OnClickCancel.
            base.Initialize("設定", "OK", "キャンセル", OnClickSave, OnClickCancel);
        }
        public override void InitializePath()
        {
            base.InitializePath();

            var tab1Rect = modalRect.Find("Tab/Content/Y07a/Scroll View/Viewport/Content");
            var tab2Rect = modalRect.Find("Tab/Content/Y07b/Scroll View/Viewport/Content");
            var tab3Rect = modalRect.Find("Tab/Content/Y07c/Scroll View/Viewport/Content");

            // Controls are split across three tab contents: volumes on the first, display and
            // storage on the second, and text speed and notifications on the third.
            sliderBGM = tab1Rect.Find("Slider_BGM").GetComponent<Slider>();
            sliderSE = tab1Rect.Find("Slider_SE").GetComponent<Slider>();
            sliderVoice = tab1Rect.Find("Slider_Voice").GetComponent<Slider>();

            performanceHigh = tab2Rect.Find("Performance/Buttons/High").GetComponent<Toggle>();
            performanceLow = tab2Rect.Find("Performance/Buttons/Low").GetComponent<Toggle>();
            backgroundstagingOn = tab2Rect.Find("BackgroundStaging/Buttons/On").GetComponent<Toggle>();
            backgroundstagingOff = tab2Rect.Find("BackgroundStaging/Buttons/Off").GetComponent<Toggle>();
            downloadresources = tab2Rect.Find("DownloadResources/Buttons/Button").GetComponent<Button>();
            cacheclear = tab2Rect.Find("CacheClear/Buttons/Button").GetComponent<Button>();

            sampletext = tab3Rect.Find("TextSpeed/SampleText/Text").GetComponent<Text>();
            textSlow = tab3Rect.Find("TextSpeed/Buttons/Button_Slow").GetComponent<Toggle>();
            textNormal = tab3Rect.Find("TextSpeed/Buttons/Button_Normal").GetComponent<Toggle>();
            textFast = tab3Rect.Find("TextSpeed/Buttons/Button_Fast").GetComponent<Toggle>();
            textImmediate = tab3Rect.Find("TextSpeed/Buttons/Button_Immediate").GetComponent<Toggle>();

            pushOn = tab3Rect.Find("Notification/Buttons/Button_On").GetComponent<Toggle>();
            pushOff = tab3Rect.Find("Notification/Buttons/Button_Off").GetComponent<Toggle>();


            // These are the first three children of Tab/Content, so their order in the hierarchy
            // decides which field gets which button.
            defaultXF02a = modalRect.transform.Find("Tab/Content").GetChild(0).GetComponent<Button>();
            defaultXF02b = modalRect.transform.Find("Tab/Content").GetChild(1).GetComponent<Button>();
            defaultXF02c = modalRect.transform.Find("Tab/Content").GetChild(2).GetComponent<Button>();

            // Loading twice yields two separate objects, so edits to currentSetting never reach
            // startSetting, and Cancel can still restore it.
            startSetting = LoadSetting();
            currentSetting = LoadSetting();

            // The controls are filled from the starting settings; as a coroutine, it sets the
            // toggles one frame after the sliders.
            StartCoroutine(IUpdateUI(startSetting));
        }

        private IEnumerator IUpdateUI(GameSetting setting)
        {
            sliderBGM.value = setting.volumeBGM;
            sliderSE.value = setting.volumeSE;
            sliderVoice.value = setting.volumeVoice;
            yield return null;

            // Each pair is set by switching one toggle on; nothing here turns the other one off.
            if (setting.isHighPerformance)
            {
                performanceHigh.isOn = true;
            }
            else
            {
                performanceLow.isOn = true;
            }

            if (setting.isShowBackground)
            {
                backgroundstagingOn.isOn = true;
            }
            else
            {
                backgroundstagingOff.isOn = true;
            }

            // Unknown speeds fall through the default label to Normal, so a stored 7 selects
            // textNormal.
            switch (setting.textspeed)
            {
                case 0:
                    textSlow.isOn = true;
                    break;
                default:
                case 1:
                    textNormal.isOn = true;
                    break;
                case 2:
                    textFast.isOn = true;
                    break;
                case 3:
                    textImmediate.isOn = true;
                    break;
            }

            if (setting.isEnablePushNotification)
            {
                pushOn.isOn = true;
            }
            else
            {
                pushOff.isOn = true;
            }
        }


        //設定情報の更新
        public static void UpdateEnvironment(GameSetting setting)
        {
            //音量の更新
            BGMController.GetController().SetVolume(setting.volumeBGM);
            SEController.GetController().SetVolume(setting.volumeSE);
            VoiceController.GetController().SetVolume(setting.volumeVoice);

            //高品質モードだった場合
            if (setting.isHighPerformance)
            {
                // High performance picks the last entry in the quality list, which has the highest
                // index, and targets 60 fps.
                QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
                Debug.Log("Quality: " + QualitySettings.names[QualitySettings.names.Length - 1]);
                Application.targetFrameRate = 60;
            }
            else
            {
                // Otherwise it uses quality level 2 and targets 30 fps. Only volume and
                // performance are applied here; text speed, background and push values are only
                // stored.
                QualitySettings.SetQualityLevel(2);
                Debug.Log("Quality: " + QualitySettings.names[2]);
                Application.targetFrameRate = 30;
            }
        }

        //設定情報の初期化
        private static GameSetting GetDefaultSetting()
        {
            // These values become the fallback JSON in LoadSetting when nothing has been saved
            // yet.
            GameSetting setting = new GameSetting();
            setting.volumeBGM = 0.7f;
            setting.volumeSE = 0.7f;
            setting.volumeVoice = 0.7f;
            setting.isHighPerformance = true;
            setting.isShowBackground = true;
            setting.textspeed = 1;
            setting.isEnablePushNotification = true;
            return setting;
        }

        //ローカルからの設定情報の読み込み
        public static GameSetting LoadSetting()
        {
            //初期設定情報をテキスト化
            string text = PlayerPrefs.GetString("GameSetting", JsonUtility.ToJson(GetDefaultSetting()));
            //テキスト化された設定情報を設定情報のオブジェクトに戻す
            GameSetting setting = JsonUtility.FromJson<GameSetting>(text);
            Debug.Log("LoadSetting: " + text);
            return setting;
        }


        /// <summary>
        /// Instance handlers read their own control and forward to the static path, which does the
        /// actual update.
        /// </summary>
        public void BGMValueChanged()
        {
            BGMValueChanged(sliderBGM.value);
        }
        /// <summary>
        /// The static variants need currentSetting, which stays null until an instance has run
        /// InitializePath.
        /// </summary>
        public static void BGMValueChanged(float value)
        {
            currentSetting.volumeBGM = value;
            UpdateEnvironment(currentSetting);
        }

        public void SEValueChanged()
        {
            SEValueChanged(sliderSE.value);
        }
        public static void SEValueChanged(float value)
        {
            currentSetting.volumeSE = value;
            UpdateEnvironment(currentSetting);
        }

        public void VoiceValueChanged()
        {
            VoiceValueChanged(sliderVoice.value);
        }
        public static void VoiceValueChanged(float value)
        {
            currentSetting.volumeVoice = value;
            UpdateEnvironment(currentSetting);
        }

        public void PerformanceChanged()
        {
            // The High toggle alone decides the flag; Low being on is read as High being off.
            currentSetting.isHighPerformance = performanceHigh.isOn;
            UpdateEnvironment(currentSetting);
        }

        public void BackgroundChanged()
        {
            currentSetting.isShowBackground = backgroundstagingOn.isOn;
            UpdateEnvironment(currentSetting);
        }

        public void OnClickResourcesDownload()
        {
            /*
             * リソースダウンロードの実装はしていないため、
             * 処理は行わない
             */
        }

        public void OnClickCacheClear()
        {
            DoCacheClear();
        }

        public void TextSpeedValueChanged()
        {
            // Slow, Fast and Immediate are checked in that order; when none is on, the speed
            // becomes 1 (Normal).
            if (textSlow.isOn)
            {
                currentSetting.textspeed = 0;
            }
            else if (textFast.isOn)
            {
                currentSetting.textspeed = 2;
            }
            else if (textImmediate.isOn)
            {
                currentSetting.textspeed = 3;
            }
            else
            {
                currentSetting.textspeed = 1;
            }
            UpdateEnvironment(currentSetting);
        }

        public void PushNotificationValueChanged()
        {
            currentSetting.isEnablePushNotification = pushOn.isOn;
            UpdateEnvironment(currentSetting);
        }
        public void OnClickCancel()
        {
            // Only the running environment is reset. PlayerPrefs keeps the last saved settings, so
            // the next load returns them too.
            Debug.Log("OnClickCancel : " + JsonUtility.ToJson(startSetting));
            UpdateEnvironment(startSetting);
        }


        public static void SaveSetting(GameSetting setting)
        {
            // The whole object is stored as JSON under GameSetting, the key that LoadSetting
            // reads, and is then applied immediately.
            string text = JsonUtility.ToJson(setting);
            Debug.Log("SaveSetting: " + setting);
            PlayerPrefs.SetString("GameSetting", text);
            UpdateEnvironment(setting);
        }

        public void OnClickSave()
        {
            SaveSetting(currentSetting);
        }



        public static void DoCacheClear()
        {
            // A confirm dialog opens first; the cache is deleted only on yes, followed by a
            // notice, while no does nothing.
            ModalController modal = GameObject.Instantiate<GameObject>(Resources.Load("Common/Prefabs/Modal/Y01a") as GameObject).GetComponent<ModalController>();
            string message = "キャッシュクリアを実行すると、空き容量が増え動作が軽くなる場合があります。" +
                "\n※シナリオを読む都度ダウンロードが発生します。" +
                "\n※プレイデータは削除されませんのでご安心ください。" +
                "\n\n実行しますか？";
            modal.Initialize(message, "はい", "いいえ", () =>
            {
                DownloadManager.CacheDelete();
                ModalController closemodal = GameObject.Instantiate<GameObject>(Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject).GetComponent<ModalController>();
                closemodal.Initialize("キャッシュクリアが完了しました。", null, null);
            }, null);
        }
    }
}
