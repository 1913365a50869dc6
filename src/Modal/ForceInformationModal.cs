/*
 * Shows an information modal with a single action callback; when it is hidden, it logs the state
 * of its toggle before the base class hides it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    public class ForceInformationModal : ModalController
    {
        //モーダルを表示
        public void Initialize(UnityAction action)
        {
            base.Initialize(null, null, action);
        }

        public override void HideModal()
        {
            Toggle toggle = transform.Find("Modal/Toggle").GetComponent<Toggle>();
            Debug.Log("toggle: " + toggle.isOn.ToString());
            base.HideModal();
        }
    }
}
