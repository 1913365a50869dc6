/*
 * Plays a placeholder gacha staging with DOTween. InitializeStaging stores the finish callback and
 * instantly hides and enlarges the child Text, so it must run before PlayStaging. PlayStaging then
 * fades the text in and bounces it to normal size, and one second after the scale tween ends,
 * EndStaging runs the stored callback if one was given.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GachaStagingController : MonoBehaviour
{
    private Text debugStagingText = null;
    private Tween staging;
    private UnityAction endAction;
    public Script_SpriteStudio6_Root animroot;

    public void InitializeStaging(UnityAction endAction)
    {
        this.endAction = endAction;
        debugStagingText = transform.Find("Text").GetComponent<Text>();
        debugStagingText.DOFade(0.0f, 0);
        debugStagingText.transform.DOScale(new Vector3(3, 3, 3), 0);
        debugStagingText.text = "F03\nガチャ演出";
    }

    public void PlayStaging()
    {
        RectTransform textTransform = debugStagingText.GetComponent<RectTransform>();
        debugStagingText.DOFade(1.0f, 1.0f);
        // The callback fires about 3 seconds after this call: 2 seconds of bounce plus the 1
        // second delay.
        staging = textTransform.DOScale(new Vector3(1, 1, 1), 2.0f).SetEase(Ease.OutBounce).OnComplete(
        () =>
        {
            DOVirtual.DelayedCall(1, () =>
              {
                  EndStaging();
              });
        }
        );
    }

    private bool CallbackPlayEnd(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl)
    {
        Debug.Log("EndAnimation");
        EndStaging();
        return false;
    }

    public void EndStaging()
    {
        if (endAction != null)
        {
            endAction();
        }
    }
}
