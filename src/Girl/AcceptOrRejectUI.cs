/*
 * Confirms buying the car that CarPresenter currently targets, showing that car's level value as
 * the price and its description, while Confirm calls TryBuyCar. A failure shows a warning popup
 * with the returned error. Success is handled through the buy-succeeded event, which the popup
 * listens for only between AfterShow and BeforeClose.
 */
using Velrezo;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Girl
{
    public class AcceptOrRejectUI : BaseUI
    {
        [AutoRef]
        protected Button confirmBtn;

        [AutoRef]
        protected Button cancelBtn;

        [AutoRef]
        protected Text priceText;

        [AutoRef]
        protected Text descText;

        protected CarPresenter carPrestr;

        protected override void AfterInit()
        {
            base.AfterInit();
            confirmBtn.onClick.AddListener(BuyCar);
            cancelBtn.onClick.AddListener(Close);

            carPrestr = Game.PresenterManager.Get<CarPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();

            var carConf = carPrestr.CarConfs.FirstOrDefault(i => i.Id == carPrestr.TargetCarId);

            priceText.text = GameMath.EaseExeToStr(carConf.Level.ToString());
            descText.text = carConf.Description;

            Game.EventManager.Subscribe(GameEventArgs<BuyCarSucceesEventArgs>.EventId, BuyCarSucceedCB);
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            Game.EventManager.Unsubscribe(GameEventArgs<BuyCarSucceesEventArgs>.EventId, BuyCarSucceedCB);
        }

        public void BuyCar()
        {
            if (!carPrestr.TryBuyCar(out string error))
            {
                Game.UIManager.Show<WarnningPopupUI, string>(error, false);
            }
        }

        public void BuyCarSucceedCB(object send, GameEventArgs e)
        {
            // Close runs first, so BeforeClose unsubscribes this handler before the completion
            // popup opens. The car name comes from the event's CarId, and a missing config leaves
            // the name null, which concatenates as an empty string.
            Close();
            BuyCarSucceesEventArgs arg = null;
            if (e is BuyCarSucceesEventArgs)
            {
                arg = e as BuyCarSucceesEventArgs;
                var carConf = carPrestr.CarConfs.FirstOrDefault(i => i.Id == arg.CarId);
                var carName = carConf?.Name;
                Game.UIManager.Show<BuyCarCompleteUI, string>("我终于拥有了一辆" + carName , false);
            }

        }
    }
}
