/*
 * Shows an avatar detail modal; Initialize accepts a sprite and detail and status texts but uses
 * none of them, passing only title, button texts and actions to the base modal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class AvatarDetailController : ModalController
    {
        /// <summary>
        /// Modalの参照Pathを初期化する
        /// </summary>
        public override void InitializePath()
        {
            base.InitializePath();
        }

        public void Initialize(Sprite sprite, string detailtext, string statustext, string titletext, string acceptText, string cancelText, UnityEngine.Events.UnityAction accept, UnityEngine.Events.UnityAction cancel)
        {

            InitializePath();

            base.Initialize(titletext, acceptText, cancelText, accept, cancel);
        }

    }
}
