/*
 * Adds a title and an illustration to the base dialog. Its Initialize calls the base five-argument
 * overload, which runs this InitializePath override. As a result, titleText and illustImage are
 * found before the two lines that fill them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    public class NotificationDialogWithIllust : ModalController
    {
        private Text titleText;
        private Image illustImage;

        public override void InitializePath()
        {
            base.InitializePath();
            titleText = transform.Find("Modal/Title").GetComponent<Text>();
            illustImage = transform.Find("Modal/Illust/Image").GetComponent<Image>();
        }

        public void Initialize(string titletext, Sprite illustsprite, string modaltext, string accepttext, UnityAction accept)
        {
            base.Initialize(modaltext, accepttext, null, accept, null);
            titleText.text = titletext;
            illustImage.sprite = illustsprite;
        }

    }
}
