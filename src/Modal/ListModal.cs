/*
 * Modal with three initializers: the AP and BP versions ignore the given accept text and always
 * label the button "閉じる", while InitializeJewel passes the caller's text through.
 * ExpandClosetController uses the jewel version when it opens the shop.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Modal
{
    public class ListModal : ModalController
    {
        public override void InitializePath()
        {
            base.InitializePath();
        }

        public void InitializeAP(string modaltext, string accepttext, UnityAction accept)
        {
            this.Initialize(modaltext, "閉じる", accept);
        }

        public void InitializeBP(string modaltext, string accepttext, UnityAction accept)
        {
            this.Initialize(modaltext, "閉じる", accept);
        }

        public void InitializeJewel(string modaltext, string accepttext, UnityAction accept)
        {
            this.Initialize(modaltext, accepttext, accept);
        }

        public void OnClickItem()
        {
        }
    }
}
