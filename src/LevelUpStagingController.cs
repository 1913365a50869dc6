using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelUpStagingController : MonoBehaviour
{
    /// <summary>
    /// Shows the object and places the banner one width to the left, then fades the mask in and
    /// out over 1 s. It then slides the banner to one width right over 2 s and deactivates the
    /// object.
    /// </summary>
    public void Initialize (string text)
    {
        gameObject.SetActive(true);

        Image mask = transform.Find("Mask").GetComponent<Image>();
        Image banner = transform.Find("Banner").GetComponent<Image>();

        banner.transform.Find("Text").GetComponent<Text>().text = text;

        // A zero duration moves it instantly.
        banner.rectTransform.DOAnchorPosX(-banner.rectTransform.sizeDelta.x, 0f);
        mask.DOFade(1f, 0.5f)
            .OnComplete(() =>
            {
                mask.DOFade(0f, 0.5f)
                    .OnComplete(() =>
                    {
                        banner.rectTransform.DOAnchorPosX(banner.rectTransform.sizeDelta.x, 2f).SetEase(Ease.InOutSine)
                            .OnComplete(() =>
                            {
                                gameObject.SetActive(false);
                            });
                    });
            });
    }
}
