/*
 * Offers two ways to raise a storage capacity held by BuyCarPresenter: paying cash, or watching a
 * rewarded ad, each ending in TryAddCapacity with a flag that marks the ad path. AfterShow closes
 * the popup when capacity is already at the configured limit. Otherwise it computes the amount and
 * price, and enables the cash button only when the money covers that price.
 */
using System;
using Velrezo;
using UnityEngine.UI;
using UnityEngine;

namespace Girl
{
    public class ADCapacityUI : BaseUI
    {

        [AutoRef]
        protected Text dialogText;

        [AutoRef]
        protected Button cashAddBtn;

        [AutoRef]
        protected Button adAddBtn;

        [AutoRef]
        protected Button closeBtn;

        protected BuyCarPresenter buyCarPrestr;

        protected Action successCB;

        protected override void AfterInit()
        {
            base.AfterInit();
            closeBtn.onClick.AddListener(Close);
            cashAddBtn.onClick.AddListener(() =>
            {
                buyCarPrestr.TryAddCapacity(false);
                Close();
            });
            // The popup closes right after the video is requested, so the success and error
            // callbacks run later, after it is gone.
            adAddBtn.onClick.AddListener(() =>
            {
                AdsManager.Instance.LoadVideo(Advertise.AdsAddCapacity, () => 
                {
                    buyCarPrestr.TryAddCapacity(true); 
                }, error => 
                { 
                    Game.UIManager.Show<WarnningPopupUI, string>(error, false); 
                });
                Close();
            });

            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            var constData = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            if(constData.CapacityLimit <= buyCarPrestr.TradeInfo.Value.Capacity)
            {
                Close();
                return;
            }
            // The target is current capacity plus 50 plus ad uses times AddCapacity, clamped to
            // the limit; e.g. capacity 100, two ad uses, AddCapacity 10 and limit 200 give 170, so
            // 70 is added.
            var addCapacity = (Mathf.Clamp(buyCarPrestr.Capacity + 50 + buyCarPrestr.TradeInfo.Value.CapacityAdTime * constData.AddCapacity, 0, constData.CapacityLimit) - buyCarPrestr.Capacity);
            var price = GameMath.EaseExeToStr((addCapacity * constData.AddCapacityPrice).ToString());
            dialogText.text = $"花{price}现金扩充{addCapacity}个仓库";
            cashAddBtn.interactable = buyCarPrestr.Money >= addCapacity * constData.AddCapacityPrice;
        }
    }
}
