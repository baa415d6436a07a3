/*
 * Dialog for starting a new round of the car-buying game. Confirm asks BuyCarPresenter to start
 * the game and then closes; add-money asks it to add starting money; close just closes. While the
 * dialog is shown, each money-change event redraws the money total and the used/limit count. The
 * event listener is added on show and removed before close.
 */
namespace Girl
{
    using DG.Tweening;
    using Velrezo;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class RestartBuyCarUI : BaseUI
    {
        [AutoRef] protected Button confirmBtn;
        [AutoRef] protected Button addMoneyBtn;
        [AutoRef] protected Button closeBtn;

        [AutoRef] protected Text addMoneyText;

        [AutoRef] protected Text moneyText;

        private ConstantsConfig constantConfig;
        private BuyCarPresenter buyCarPrestr;

        protected override void AfterInit()
        {
            base.AfterInit();

            confirmBtn.onClick.AddListener(() =>
            {
                buyCarPrestr.TryStartGame();
                Close();
            });
            addMoneyBtn.onClick.AddListener(() =>
            {
                buyCarPrestr.TryAddInitMoney();
            });
            closeBtn.onClick.AddListener(Close);

            // The click lambdas read this field only when they run, so assigning it after
            // AddListener still gives them the presenter.
            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
            constantConfig = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            
        }

        protected override void AfterShow()
        {
            base.AfterShow();

            // With no rounds left, the dialog skips its own UI and runs the confirm path at once,
            // which starts the game and closes the dialog.
            if (buyCarPrestr.Round <= 0)
            {
                confirmBtn.onClick.Invoke();
                return;
            }

            addMoneyText.text = "+" + constantConfig.AddMoney.ToString();

            RefreshUI();

            Game.EventManager.Subscribe(GameEventArgs<MoneyChangeEventArgs>.EventId, RefreshUI);
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();

            Game.EventManager.Unsubscribe(GameEventArgs<MoneyChangeEventArgs>.EventId, RefreshUI);
        }

        protected void RefreshUI(object send = null, GameEventArgs e = null)
        {
            moneyText.text = buyCarPrestr.Money.ToString();
            // Writes the button's child text as used-over-limit, for example "2/5" after two
            // add-money uses with a limit of 5.
            addMoneyBtn.GetComponentInChildren<Text>().text = string.Format("{0}/{1}", buyCarPrestr.TradeInfo.Value.AdMoneyCount, constantConfig.AddMoneyLimit);
        }


    }
}
