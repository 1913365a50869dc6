/*
 * Builds a transfer modal with four buttons under its Buttons child and connects each one to its
 * own click handler. InitializePath must run first, so that the button fields are set before
 * Initialize adds the listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class AccountTransferController : ModalController
    {
        private Button twitter;
        private Button gamecenter;
        private Button google;
        private Button code;

        override public void InitializePath()
        {
            base.InitializePath();

            // Each lookup throws if the named child or its Button is absent, because Find then
            // returns null and the next call dereferences it.
            twitter = modalRect.transform.Find("Buttons/Button_Twitter").GetComponent<Button>();
            gamecenter = modalRect.transform.Find("Buttons/Button_GameCenter").GetComponent<Button>();
            google = modalRect.transform.Find("Buttons/Button_Google").GetComponent<Button>();
            code = modalRect.transform.Find("Buttons/Button_InAppCode").GetComponent<Button>();
        }

        public void Initialize()
        {
            Initialize(null, null, null);

            twitter.onClick.AddListener(OnClickTwitter);
            gamecenter.onClick.AddListener(OnClickGameCenter);
            google.onClick.AddListener(OnClickGoogle);
            code.onClick.AddListener(OnClickCode);
        }

        public void OnClickTwitter()
        {

        }

        public void OnClickGameCenter()
        {

        }

        public void OnClickGoogle()
        {

        }

        public void OnClickCode()
        {

        }
    }
}
