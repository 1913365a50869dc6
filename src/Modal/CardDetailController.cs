/*
 * Fills an avatar card modal with icon, name, level, experience gauge, description and skill
 * texts, then hands a fixed title and the buttons to the base modal. The shorter overloads all end
 * in the six-argument Initialize. The user-avatar overloads first set showLockButton and wire the
 * Lock toggle, whose changes run a lock request and, on success, update the cached userAvatar and
 * call endAction. The accept and cancel texts and actions are public fields read at the end of
 * Initialize, so callers set them beforehand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Modal;
using Battle;

namespace Modal
{

    public class CardDetailController : ModalController
    {
        public AvatarAPI.Avatar avatar;
        public AvatarAPI.UserAvatar userAvatar;
        public string acceptText, cancelText;
        public UnityEngine.Events.UnityAction acceptAction, cancelAction;

        /// <summary>
        /// False unless a user-avatar overload set it; decides whether the Modal/Lock object is
        /// shown.
        /// </summary>
        private bool showLockButton;

        /// <summary>
        /// Modalの参照Pathを初期化する
        /// </summary>
        public override void InitializePath()
        {
            base.InitializePath();
        }

        public void Initialize(AvatarAPI.Avatar avatar, AvatarAPI.ResponseAvatarDeckAPI result)
        {
            // Level 1 with every experience value -1: unless max_level is 1 or less, the EXP
            // branch falls to its last case, giving an empty text and an empty gauge.
            Initialize(avatar, 1, -1, -1, -1, result);
        }

        public void Initialize(AvatarAPI.Avatar avatar, AvatarAPI.UserAvatar userAvatar, AvatarAPI.ResponseAvatarDeckAPI result)
        {
            Initialize(avatar, userAvatar, result, null);

        }

        public void Initialize(AvatarAPI.Avatar avatar, AvatarAPI.UserAvatar userAvatar, AvatarAPI.ResponseAvatarDeckAPI result, UnityEngine.Events.UnityAction endAction)
        {
            this.userAvatar = userAvatar;
            // Set before the six-argument call, which reads it to show the lock toggle.
            showLockButton = true;

            Debug.Log(avatar.name);

            // isOn is assigned before the listener is added, so this assignment sends no lock
            // request.
            transform.Find("Modal/Lock").GetComponent<Toggle>().isOn = userAvatar.lock_flag == 1;
            transform.Find("Modal/Lock").GetComponent<Toggle>().onValueChanged.AddListener((bool val)=>{
                OnClickLockButton(userAvatar.id, val ? 1 : 0, endAction);
            });

            // baseEXP is the experience base of the current level and maxEXP that of the next, so
            // the gauge spans only the current level.
            Initialize(avatar, userAvatar.level, AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, userAvatar.level, result), userAvatar.exp, AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, userAvatar.level + 1, result), result);
        }

        private void OnClickLockButton(int id, int lock_flag, UnityEngine.Events.UnityAction endAction)
        {
            StartCoroutine(IOnClickLockButton(id, lock_flag, endAction));
        }

        private IEnumerator IOnClickLockButton(int id, int lock_flag, UnityEngine.Events.UnityAction endAction)
        {
            // The retry callback restarts the whole lock request with the same id and flag.
            IEnumerator col = AvatarAPI.GetAPI().IAvatarLock(id, lock_flag, ()=>{OnClickLockButton(id, lock_flag, endAction);});
            yield return StartCoroutine(col);
            // After the inner coroutine ends, Current holds its last yielded value, read here as
            // the parsed response.
            APIManager.ResponseBasePlusMe result = (APIManager.ResponseBasePlusMe)col.Current;

            if(result != null && result.status == (int)APIResponseStatus.Success)
            {
                // The cached flag changes only after the server reports success.
                userAvatar.lock_flag = lock_flag;
                if(endAction != null)
                {
                    endAction();
                }
            }
        }

        public void Initialize(AvatarAPI.Avatar avatar, int level, int baseEXP, int EXP, int maxEXP, AvatarAPI.ResponseAvatarDeckAPI result)
        {

            // Runs ahead of every modalRect lookup below.
            InitializePath();
            this.avatar = avatar;
            transform.Find("Modal/Lock").gameObject.SetActive(showLockButton);

            Image icon = modalRect.transform.Find("Status/Icon").GetComponent<Image>();
            // A preloaded sprite wins; otherwise the icon is downloaded by file_id_icon.
            if(avatar.sprite != null)
            {
                icon.sprite = avatar.sprite;
            }else
            {
                DownloadManager.GetManager().GetTexture(icon, "AvatarIcon", avatar.file_id_icon+"", "");
            }

            // Both the icon and its Still child open the still image, only when a card file id
            // exists; Still itself is shown further down by the same test.
            if(avatar.file_id_card != 0)
            {
                modalRect.transform.Find("Status/Icon/Still").gameObject.AddComponent<Button>().onClick.AddListener(()=>{
                    OnClickShowStill();
                });
                modalRect.transform.Find("Status/Icon").gameObject.AddComponent<Button>().onClick.AddListener(()=>{
                    OnClickShowStill();
                });
            }

            string exptext = "";
            // Worked example: baseEXP 100, maxEXP 200, EXP 150 gives fillAmount 0.5 and the text
            // 次のレベルまで 50; reaching max_level overrides this with a full gauge.
            if(avatar.max_level <= level)
            {
                exptext = "最大強化";
                modalRect.transform.Find("Status/Status/EXP/Gauge/Background/Fill").GetComponent<Image>().fillAmount = 1;

            }else if(0 <= EXP)
            {
                exptext = "次のレベルまで " + (maxEXP - EXP);
                modalRect.transform.Find("Status/Status/EXP/Gauge/Background/Fill").GetComponent<Image>().fillAmount= (float)(EXP - baseEXP) / (maxEXP - baseEXP);

            }else
            {
                exptext = "";
                modalRect.transform.Find("Status/Status/EXP/Gauge/Background/Fill").GetComponent<Image>().fillAmount = 0;

            }

            modalRect.transform.Find("Status/Status/EXP/Text").GetComponent<Text>().text = exptext;
            modalRect.transform.Find("Status/Status/Text").GetComponent<Text>().text = avatar.name;
            modalRect.transform.Find("Status/Status/Level/Value").GetComponent<Text>().text = level + "/<size=40>" + avatar.max_level + "<color=#ef7684></color></size>";
            modalRect.transform.Find("Status/Texts/Text/Viewport/Content/Text").GetComponent<Text>().text = avatar.description;

            string detailtext = "";
            if(result != null)
            {
                List<AvatarAPI.AvatarSkill> skills = avatar.GetSkillDatas(level, result);
                for(int i=0; i<skills.Count; i++)
                {
                    AvatarAPI.AvatarSkill skill = skills[i];
                    // Each skill text is followed by a blank line; the Trim below drops the
                    // trailing newlines and one newline is added back.
                    detailtext += skill.GetSkillText() + "\n\n";
                }
            }else
            {
                detailtext = "No data";
            }
            modalRect.transform.Find("Status/Texts/Skill/Viewport/Content/Text").GetComponent<Text>().text = detailtext.Trim() + "\n";

            modalRect.transform.Find("Status/Icon/Still").gameObject.SetActive(avatar.file_id_card != 0);

            // Level and EXP rows stay visible only for avatar_type_id 2.
            if(avatar.avatar_type_id != 2)
            {
                modalRect.transform.Find("Status/Status/Level").gameObject.SetActive(false);
                modalRect.transform.Find("Status/Status/EXP").gameObject.SetActive(false);
            }

            // Only an empty string is replaced with the default text; a null cancelText is passed
            // on as is.
            if(cancelText == "")
            {
                cancelText = "戻る";
            }
            // The accept button is shown only when acceptAction was set beforehand.
            transform.Find("Modal/Buttons/Button_Accept").gameObject.SetActive(acceptAction != null);
            base.Initialize("スキル詳細", acceptText, cancelText, acceptAction, cancelAction);
        }

        public void OnClickShowStill()
        {
            // Loads the still-image modal prefab from Resources and passes the card file id as a
            // string.
            GameObject.Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/StillModal")).GetComponent<StillModalController>().Initialize(avatar.file_id_card+"");
        }


    }
}
