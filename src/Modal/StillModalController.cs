/*
 * Loads a still image by id into the modal's Image and shows the modal only from the download
 * callback, so it opens with the picture in place.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    public class StillModalController : ModalController
    {

        public override void InitializePath()
        {
            base.InitializePath();
        }

        public void Initialize(string stillid)
        {
            StartCoroutine(IInitialize(stillid));
        }

        private IEnumerator IInitialize(string stillid)
        {
            Image img = transform.Find("Modal").GetComponent<Image>();

            yield return StartCoroutine(DownloadManager.GetManager().IGetTexture(img, "Still", stillid, "", () =>
            {
                Initialize(null, null, null);
            }));
        }
    }
}
