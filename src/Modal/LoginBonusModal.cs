/*
 * Fills a login-bonus modal with up to fourteen daily reward slots, marks collected days, then
 * highlights today's reward in a delayed popup and shows the next reward's icon, name and
 * description. Rewards are found by step through a linear search over bonus.rewards, and last_step
 * from the result decides both today's step and the next one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Battle;
using DG.Tweening;

namespace Modal
{
    public class LoginBonusModal : ModalController
    {
        public Color[] attributeColors;

        /// <summary>
        /// Modalの参照Pathを初期化する
        /// </summary>
        public override void InitializePath()
        {
            base.InitializePath();
        }

        public void Initialize(HomeController.LoginBonus bonus, UnityAction closeAction)
        {
            Initialize(null, null, closeAction);

            int todaystep = bonus.result.last_step;

            transform.Find("Modal/Header/Text").GetComponent<Text>().text = bonus.category.name;

            Transform content = transform.Find("Modal/Content");
            // Slots are Content children 1 to 14, so child 0 is never touched; a day with no
            // reward hides its slot.
            for(int i=1; i<=14; i++)
            {
                HomeController.Reward reward = GetLoginBonusReward(bonus, i);
                if(reward != null)
                {
                    // Rarity is fixed at 1, so every slot uses attributeColors[0], which must
                    // exist.
                    int rarity = 1;
                    Image itemImage = content.GetChild(i).GetComponent<Image>();
                    DownloadManager.GetManager().GetTexture(itemImage, "AvatarIcon", reward.file_id_icon+"", "");
                    itemImage.transform.Find("Header").GetComponent<Outline>().effectColor = attributeColors[rarity -1];
                    itemImage.transform.Find("Header/Text").GetComponent<Text>().color = attributeColors[rarity -1];
                    itemImage.transform.Find("Header/Text").GetComponent<Text>().text = i + "day";
                    // The Get mark is shown for every day up to and including today's step.
                    itemImage.transform.Find("Get").GetComponent<Image>().enabled = (i <= todaystep || (bonus.result.last_flag == 1 && i < todaystep));
                }else
                {
                    content.GetChild(i).gameObject.SetActive(false);
                }
            }

            //強調表示
            HomeController.Reward todaybonus = GetLoginBonusReward(bonus, todaystep);
            if(todaybonus != null)
            {
                 // The popup opens half a second after this setup, through a DOTween delayed call.
                 DOVirtual.DelayedCall(0.5f,()=>{
                     BlackTextModalController.Show(todaybonus.name, todaybonus.file_id_icon+"");
                });
            }else
            {
                Debug.LogError("Can't Get TodayBonus: last_step="+todaystep);
            }


            // Worked example: last_step 3 gives next step 4; with last_flag 1 it becomes step 1.
            int nextstep = todaystep+1;
            //連続ログインが途切れていた場合、次回とする
            if(bonus.result.last_flag == 1)
            {
                nextstep = 1;
            }
            HomeController.Reward nextbonus = GetLoginBonusReward(bonus, nextstep);
            if(nextbonus != null)
            {
                Image nextimage = transform.Find("Modal/Next/Content").GetComponent<Image>();
                DownloadManager.GetManager().GetTexture(nextimage, "AvatarIcon", nextbonus.file_id_icon + "", "");
                transform.Find("Modal/Next/Name").GetComponent<Text>().text = nextbonus.name;
                transform.Find("Modal/Next/Detail").GetComponent<Text>().text = nextbonus.description;
            }else
            {
                Debug.LogError("Can't Get NextBonus: next_step="+nextstep);
            }

        }

        /// <summary>
        /// Returns the first reward whose step matches, or null when none does, which callers log
        /// as an error.
        /// </summary>
        private HomeController.Reward GetLoginBonusReward(HomeController.LoginBonus bonus, int step)
        {
            foreach(HomeController.Reward reward in bonus.rewards)
            {
                if(reward.step == step)
                {
                    return reward;
                }
            }

            return null;
        }

    }
}
