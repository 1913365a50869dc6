/*
 * Modal that fills its scroll list with six sample support entries cloned from two templates;
 * clicking any entry logs and closes the modal. InitializePath must have resolved content before
 * Initialize looks up the templates.
 */
using Modal;
using UnityEngine;
using UnityEngine.UI;

public class SelectSupportItemModal : ModalController
{
    private Transform content;

    public override void InitializePath()
    {
        base.InitializePath();

        // Container under modalRect that holds the Friend and Guest templates and receives the
        // clones.
        content = modalRect.transform.Find("Scroll View/Viewport/Content");
    }

    public void Initialize()
    {
        Initialize(null, null, null);

        GameObject friendTemplate = content.transform.Find("Friend").gameObject;
        GameObject guestTemplate = content.transform.Find("Guest").gameObject;

        // Even indices clone the friend template and odd ones the guest template, so entries 0, 2
        // and 4 are friends and 1, 3 and 5 are guests.
        for (int i = 0; i < 6; ++i)
        {
            bool isFriend = i % 2 == 0;
            string friendName = "フレンド " + i;
            string skillName = "スキル名";
            int level = 999;
            string info = "スキルの効果がここに記載されます。";

            GameObject cloneObj = GameObject.Instantiate(isFriend ? friendTemplate : guestTemplate);
            cloneObj.transform.SetParent(content);
            cloneObj.transform.localScale = new Vector3(1, 1, 1);
            cloneObj.transform.Find("FriendName").GetComponent<Text>().text = friendName;
            cloneObj.transform.Find("Title").GetComponent<Text>().text = skillName + "　Lv" + level.ToString();
            cloneObj.transform.Find("Introduction").GetComponent<Text>().text = info;

            Button clonebutton = cloneObj.GetComponent<Button>();
            clonebutton.onClick.RemoveAllListeners();
            clonebutton.onClick.AddListener(delegate
            {
                Debug.Log("フレンドの選択");
                HideModal();
            });
        }
        // Templates are hidden only after cloning, so the clones copy their active state and stay
        // visible.
        friendTemplate.gameObject.SetActive(false);
        guestTemplate.gameObject.SetActive(false);
    }
}
