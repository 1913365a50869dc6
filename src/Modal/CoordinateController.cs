/*
 * Shows the user's avatars of one category as mutually exclusive toggles, lets the player pick
 * one, and writes the pick into one deck's slot for that category. Initialize stores the deck
 * index and category, runs the base modal setup, then starts IInitialize, which builds one toggle
 * per matching avatar and marks the one the deck already holds. Turning a toggle on calls
 * OnClickAvatarButton, which records newAvatar and refreshes the "New" panel through
 * ChangeInfomation, while the "Old" panel keeps the avatar equipped when the list was built.
 * SetCoordinate must be called after a selection: it moves the equip flags and stores the new id
 * in the deck field numbered by categoryID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    public class CoordinateController : ModalController
    {
        /// <summary>
        /// Scroll content that receives the created toggles; assigned in IInitialize and used as
        /// their parent.
        /// </summary>
        private Transform content;
        /// <summary>
        /// Index into response.user_deck; Initialize clamps it so it is never negative.
        /// </summary>
        private int decknum;
        /// <summary>
        /// Filters which avatars are listed and picks which of the six user_avatar_id fields
        /// SetCoordinate and GetCoordinate touch; values outside 1 to 6 match no field.
        /// </summary>
        private int categoryID;
        /// <summary>
        /// Avatar equipped in the deck slot when the list was built; stays null if no listed avatar
        /// matches the deck's stored id.
        /// </summary>
        private AvatarAPI.UserAvatar oldAvatar;
        /// <summary>
        /// Last avatar whose toggle turned on; null until a toggle turns on, and SetCoordinate does
        /// nothing while it is null.
        /// </summary>
        private AvatarAPI.UserAvatar newAvatar;
        /// <summary>
        /// Sort-order arrow image; InitializePath replaces the serialized value by looking it up
        /// under modalRect.
        /// </summary>
        [SerializeField]
        private Image order;
        [SerializeField]
        private Button sort;
        /// <summary>
        /// Cloned once per listed avatar; the clone needs Toggle and Image components and children
        /// named "Level" and "Lock".
        /// </summary>
        public GameObject prefab_ToggleElement;

        /// <summary>
        /// Runs base path setup first, then finds the sort controls; if a path is missing, Find
        /// returns null and the GetComponent call throws.
        /// </summary>
        public override void InitializePath()
        {
            base.InitializePath();
            this.order = this.modalRect.transform.Find("Sort/Button_Order/Image").GetComponent<Image>();
            this.sort = this.modalRect.transform.Find("Sort/Button_Sort").GetComponent<Button>();
        }

        /// <summary>
        /// A negative deck number becomes 0, for example -1 selects deck 0, and the clamped value
        /// is passed on to the coroutine. The base Initialize runs before the coroutine, so the
        /// modal frame exists while the list fills in.
        /// </summary>
        public void Initialize(string modaltext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel, int decknumber, int categoryID, AvatarAPI.ResponseAvatarDeckAPI response)
        {
            if (decknumber < 0)
                decknumber = 0;
            this.decknum = decknumber;
            this.categoryID = categoryID;
            this.Initialize(modaltext, accepttext, canceltext, accept, cancel);
            //ユーザーのキャラ装備情報取得
            this.StartCoroutine(this.IInitialize(modaltext, accepttext, canceltext, accept, cancel, decknumber, categoryID, response));
        }

        /// <summary>
        /// For each user avatar, the matching avatar definition is found by a linear search on id;
        /// avatars with no definition or another category are skipped. The list is built over
        /// several frames, and the tutorial starts only after the last element is created.
        /// </summary>
        private IEnumerator IInitialize(string modaltext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel, int decknumber, int categoryID, AvatarAPI.ResponseAvatarDeckAPI response)
        {
            this.content = this.transform.Find("Modal/Scroll View/Viewport/Content");
            // A new ToggleGroup is added on each run, so turning one toggle on turns the others
            // off.
            ToggleGroup group = content.gameObject.AddComponent<ToggleGroup>();
            foreach (AvatarAPI.UserAvatar useravatar in response.user_avatar)
            {
                AvatarAPI.Avatar avatar = null;
                foreach (AvatarAPI.Avatar a in response.avatar)
                {
                    if (a.id == useravatar.avatar_id)
                    {
                        avatar = a;
                        break;
                    }
                }
                if (avatar == null)
                    continue;
                if (avatar.avatar_category_id != categoryID)
                    continue;

                GameObject element = Instantiate(this.prefab_ToggleElement);
                SEController.AttachSEEmitter(element.transform);
                element.transform.Find("Level").GetComponent<Text>().text = AvatarAPI.GetAvatarLevelText(useravatar.level, avatar.max_level);
                // The lock icon is shown only when lock_flag is exactly 1.
                element.transform.Find("Lock").gameObject.SetActive(useravatar.lock_flag == 1);
                element.SetActive(true);
                // After reparenting, the local scale is reset to 1 so each element keeps the
                // prefab's size regardless of the parent's scale.
                element.transform.SetParent(this.content);
                element.transform.localScale = new Vector3(1f, 1f, 1f);
                Toggle toggle = element.GetComponent<Toggle>();
                toggle.group = group;
                AvatarAPI.UserAvatar toggleAvatar = useravatar;
                toggle.onValueChanged.AddListener((val) =>
                {
                    // Only a toggle turning on reports a selection; the one that the group
                    // switches off is ignored.
                    if (val == true)
                        this.OnClickAvatarButton(toggleAvatar, response);
                });
                element.name = avatar.name;
                //Toggleが持つオリジナルの情報をobjに追加
                AvatarButton avatarButton = element.AddComponent<AvatarButton>();
                avatarButton.userAvatar = useravatar;
                //imageコンポーネントを取得しダウンロード
                Image image = element.GetComponent<Image>();
                DownloadManager.GetManager().GetTexture(image, "AvatarIcon", "" + avatar.file_id_icon, null);
                // The deck stores ids as strings, so the id is concatenated with "" before
                // comparing. A match records the equipped avatar and fills both panels with it, so
                // Old and New look the same until another toggle is picked. Setting isOn runs the
                // listener above when the toggle was off.
                if (useravatar.id + "" == response.user_deck[decknum].GetUserAvatarID(categoryID))
                {
                    oldAvatar = avatarButton.userAvatar;
                    avatarButton.GetComponent<Toggle>().isOn = true;
                    ChangeInfomation(oldAvatar, this.transform.Find("Modal/States/Old").transform, response);
                    ChangeInfomation(oldAvatar, this.transform.Find("Modal/States/New").transform, response);
                }
                // Yields one frame per created element; skipped avatars do not yield.
                yield return null;
            }
            // The logged count is the full user_avatar length, including skipped avatars.
            Debug.Log("Initialize AvatarModal: count = " + response.user_avatar.Length);

            //チュートリアル中ならモーダル表示後のイベントを出す
            if (TutorialManager.IsPlaying == true)
                ShowTutorial();
        }

        private void OnClickAvatarButton(AvatarAPI.UserAvatar newavatar, AvatarAPI.ResponseAvatarDeckAPI response)
        {
            // Picking the same id again leaves the state and panel unchanged.
            if (this.newAvatar != null && this.newAvatar.id == newavatar.id)
                return;
            this.newAvatar = newavatar;
            this.ChangeInfomation(newavatar, this.transform.Find("Modal/States/New").transform, response);
        }

        //右寄せ情報を更新
        private void ChangeInfomation(AvatarAPI.UserAvatar useravatar, Transform root, AvatarAPI.ResponseAvatarDeckAPI response)
        {
            // A null avatar makes the thumbnail fully transparent (alpha 0) and shows "装備なし".
            // Otherwise the text is the name, an attribute line, a blank line and each skill as a
            // coloured name followed by its description. For example, with the description
            // "攻撃+{value}%", a value of 10 and the format "0", the line reads "攻撃+10%".
            Image image = root.Find("Thumbnail").GetComponent<Image>();
            Text text = root.transform.Find("Status/Viewport/Content/Text").GetComponent<Text>();
            if (useravatar == null)
            {
                image.color = new Color(1f, 1f, 1f, 0f);
                text.text = "装備なし";
            }
            else
            {
                AvatarAPI.Avatar avatar = AvatarAPI.GetAPI().GetAvatarByAvatarID(useravatar.avatar_id, response.avatar);
                DownloadManager.GetManager().GetTexture(image,"AvatarIcon", "" + avatar.file_id_icon,"");
                string skilltext = "";
                if (avatar != null)
                {
                    var skills = avatar.GetSkillDatas(useravatar.level, response);
                    for (int i = 0; i < skills.Count; i++)
                        skilltext += "<color=#60dada>" + skills[i].name + "</color>\n" + skills[i].description.Replace("{value}", skills[i].value.ToString(skills[i].format)) + "\n\n";
                    // When no skills are returned, "スキルなし" is shown in place of the skill list.
                    if (string.IsNullOrEmpty(skilltext))
                        skilltext = "スキルなし";
                    string infotext = avatar.name + "\n属性: " + AvatarAPI.GetAttributeName(avatar.avatar_attribute_id) + "\n\n" + skilltext;
                    // Trim drops the blank lines left after the last skill.
                    text.text = infotext.Trim();
                }
            }
        }

        /// <summary>
        /// Opens the sort modal with one category holding five fixed elements, all unselected; its
        /// OK button calls the sort modal's own OnClickOK.
        /// </summary>
        public void OnClickSortButton()
        {
            GameObject modalObject = Instantiate(Resources.Load("Common/Prefabs/Modal/Y07ab")as GameObject);
            SortModalController sortmodalctrl = modalObject.GetComponent<SortModalController>();
            List<SortModalController.CategoryElement> elements = new List<SortModalController.CategoryElement>();
            elements.Add(new SortModalController.CategoryElement("ソート項目1", false));
            elements.Add(new SortModalController.CategoryElement("ソート項目2", false));
            elements.Add(new SortModalController.CategoryElement("ソート項目3", false));
            elements.Add(new SortModalController.CategoryElement("ソート項目4", false));
            elements.Add(new SortModalController.CategoryElement("ソート項目5", false));
            List<SortModalController.Category> categories = new List<SortModalController.Category>();
            categories.Add(new SortModalController.Category("条件カテゴリ1", elements));
            sortmodalctrl.Initialize("並び替える基準・条件を指定", "OK", "キャンセル", () => sortmodalctrl.OnClickOK(), null, elements, categories);
        }

        public void OnClickSortOrderButton()
        {
            // Turns the arrow 180 degrees around z, so two clicks bring it back to where it
            // started.
            this.order.transform.Rotate(0, 0, 180);
        }

        /// <summary>
        /// For example, categoryID 3 and newAvatar.id 42 set user_avatar_id_3 to "42" on deck
        /// decknum. The equip flags change even when categoryID matches no case.
        /// </summary>
        public void SetCoordinate(AvatarAPI.ResponseAvatarDeckAPI response)
        {
            if (this.newAvatar == null)
                return;
            if (this.oldAvatar != null)
                this.oldAvatar.equip_flag = 0;
            if (this.newAvatar != null)
                this.newAvatar.equip_flag = 1;
            switch (this.categoryID)
            {
                case 1: response.user_deck[decknum].user_avatar_id_1 = "" + this.newAvatar.id; break;
                case 2: response.user_deck[decknum].user_avatar_id_2 = "" + this.newAvatar.id; break;
                case 3: response.user_deck[decknum].user_avatar_id_3 = "" + this.newAvatar.id; break;
                case 4: response.user_deck[decknum].user_avatar_id_4 = "" + this.newAvatar.id; break;
                case 5: response.user_deck[decknum].user_avatar_id_5 = "" + this.newAvatar.id; break;
                case 6: response.user_deck[decknum].user_avatar_id_6 = "" + this.newAvatar.id; break;
            }
            Debug.Log("SetCoordinate: DeckNumber=" + this.decknum + ", newAvatar=" + this.newAvatar.id);
        }

        /// <summary>
        /// Reads the slot for categoryID from the deck given by the parameter, not from the stored
        /// decknum; other categories give null.
        /// </summary>
        public string GetCoordinate(int decknum, AvatarAPI.ResponseAvatarDeckAPI response)
        {
            switch (this.categoryID)
            {
                case 1: return response.user_deck[decknum].user_avatar_id_1;
                case 2: return response.user_deck[decknum].user_avatar_id_2;
                case 3: return response.user_deck[decknum].user_avatar_id_3;
                case 4: return response.user_deck[decknum].user_avatar_id_4;
                case 5: return response.user_deck[decknum].user_avatar_id_5;
                case 6: return response.user_deck[decknum].user_avatar_id_6;
            }
            return null;
        }

        private void ShowTutorial()
        {
            // Uses the content's child at index 1, so at least two children must exist or GetChild
            // throws. After that element is highlighted, the next step turns it on, which selects
            // it through the toggle listener, then highlights the accept button and finally
            // accepts.
            GameObject go = this.transform.Find("Modal/Scroll View/Viewport/Content").transform.GetChild(1).gameObject;
            TutorialView.Show(go.name, "", () =>
            {
                //装備を変更する
                go.GetComponent<Toggle>().isOn = true;
                TutorialView.Show("Modal/Buttons/Button_Accept", "", () => 
                {
                    this.OnClickAccept();
                });
            });
        }
    }

    //button元を増やしたい場合、画像(複数の場合)やコンポーネントを変更する
    class AvatarButton : MonoBehaviour
    {
        /// <summary>
        /// Holds the user avatar of the element it is added to; IInitialize sets the field after
        /// AddComponent.
        /// </summary>
        public AvatarAPI.UserAvatar userAvatar;
        public AvatarButton(AvatarAPI.UserAvatar userAvatar)
        {
            this.userAvatar = userAvatar;
        }
    }
}
