/*
 * Daily bonus popup: the star amount shown and granted is 100 plus ten per game day, or triple
 * that when claimed through a rewarded ad. Every close, whether by the mask, the close button or a
 * claim, calls GiveupBonus on BonusPresenter. A successful claim plays the star reward animation
 * starting at the claim button.
 */
using Velrezo;
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Girl
{
    public class BonusUI : BaseUI
    {
        [AutoRef]
        private Button closeBtn;
        [AutoRef]
        private Button hideMask;
        [AutoRef]
        private Button getRewardBtn;
        [AutoRef]
        private Button adRewardBtn;
        [AutoRef]
        private Text rewardCount;
        protected override void AfterInit()
        {
            base.AfterInit();
            closeBtn.onClick.AddListener(Close);
            hideMask.onClick.AddListener(Close);
            getRewardBtn.onClick.AddListener(OnGetReward);
            adRewardBtn.onClick.AddListener(OnAdReward);
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            // E.g. on game day 5 this shows 150, while the ad path would grant 450.
            rewardCount.text = (100 + Game.PresenterManager.Get<PlayerPresenter>().GetGameDay() * 10).ToString();
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            Game.PresenterManager.Get<BonusPresenter>().GiveupBonus();
        }

        private void OnGetReward()
        {
            // Close comes before TryGetBonus, so BeforeClose's GiveupBonus call runs before the
            // claim is attempted.
            Close();
            if (Game.PresenterManager.Get<BonusPresenter>().TryGetBonus(false, out string error))
            {
                Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(RewardType.Start, getRewardBtn.transform.position, 100 + Game.PresenterManager.Get<PlayerPresenter>().GetGameDay() * 10, false);
                return;
            }
            Game.UIManager.Show<WarnningPopupUI, string>(error, false);
        }

        private void OnAdReward()
        {
            // The popup stays open while the video plays and closes only in the success callback;
            // on a load error it stays open behind the warning.
            AdsManager.Instance.LoadVideo(Advertise.AdsDayBonus, () =>
            {
                Close();
                if (Game.PresenterManager.Get<BonusPresenter>().TryGetBonus(true, out string error))
                {
                    Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(RewardType.Start, getRewardBtn.transform.position, 300 + Game.PresenterManager.Get<PlayerPresenter>().GetGameDay() * 30, false);
                    return;
                }
                Game.UIManager.Show<WarnningPopupUI, string>(error, false);
            }, error =>
            {
                Game.UIManager.Show<WarnningPopupUI, string>(error, false);
            });
        }
    }
}
