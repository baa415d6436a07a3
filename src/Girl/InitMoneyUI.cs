/*
 * Starting-money window: shows the current money and how many ad-money bonuses have been taken
 * against the configured limit, and lets the player request another through the buy-car presenter.
 * It refreshes on every money change event while shown; the subscription made in AfterShow is
 * removed in BeforeClose.
 */
using System;
using Velrezo;
using UnityEngine.UI;

namespace Girl
{
    public class InitMoneyUI : BaseUI
    {
        [Velrezo.AutoRef] 
        protected Button startBtn;
        [Velrezo.AutoRef]
        protected Button addMoneyBtn;
        [Velrezo.AutoRef]
        protected Button closeBtn;
        [Velrezo.AutoRef]
        protected Text addMoneyText;
        [Velrezo.AutoRef]
        protected Text moneyText;

        private ConstantsConfig constantConfig;
        private BuyCarPresenter buyCarPrestr;

        protected override void AfterInit()
        {
            base.AfterInit();

            startBtn.onClick.AddListener(Close);
            // The lambda reads buyCarPrestr only when clicked, so it works even though the field
            // is assigned a few lines later.
            addMoneyBtn.onClick.AddListener(() => { buyCarPrestr.TryAddInitMoney(); });
            closeBtn.onClick.AddListener(Close);

            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
            constantConfig = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            
        }

        protected override void AfterShow()
        {
            base.AfterShow();

            addMoneyText.text = "+" + constantConfig.AddMoney.ToString();
            RefreshUI();

            Game.EventManager.Subscribe(GameEventArgs<MoneyChangeEventArgs>.EventId, RefreshUI);
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            
            Game.EventManager.Unsubscribe(GameEventArgs<MoneyChangeEventArgs>.EventId, RefreshUI);
        }

        /// <summary>
        /// The defaulted parameters let this serve both as a direct call and as the event handler.
        /// The button text reads as count over limit, such as 2/5.
        /// </summary>
        protected void RefreshUI(object send = null, GameEventArgs e = null)
        {
            moneyText.text = buyCarPrestr.TradeInfo.Value.Money.ToString();
            addMoneyBtn.GetComponentInChildren<Text>().text =
                $"{buyCarPrestr.TradeInfo.Value.AdMoneyCount}/{constantConfig.AddMoneyLimit}";
        }
    }
}
