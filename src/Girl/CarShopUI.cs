/*
 * Lists the cars in carPrestr.CarConfs as rows cloned from a hidden template, and shows each row's
 * icons, price, lock marker and buy button according to selection, purchase and unlock state.
 * AfterInit hides the template and caches both presenters once. AfterShow builds or rebinds the
 * rows with InitUI, sets their state with RefreshUI, then subscribes to the buy-success event,
 * which BeforeClose unsubscribes. A buy button passes its car id to carPrestr and opens
 * AcceptOrRejectUI, and a later success event reruns RefreshUI.
 */
using Girl;
using Newtonsoft.Json;
using Velrezo;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;


namespace Girl
{
    public class CarShopUI : BaseUI
    {
        [AutoRef] protected Transform content;
        [AutoRef] protected Transform template;
        [AutoRef] protected Text moneyText;
        [AutoRef] protected Button closeBtn;

        protected BuyCarPresenter buyCarPrestr;
        protected CarPresenter carPrestr;
        protected int selectedCarId;

        protected bool buyCarSuccess;
        protected override void AfterInit()
        {
            base.AfterInit();

            Utility.SetActive(template, false);
            closeBtn.onClick.AddListener(CloseUI);
            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
            carPrestr = Game.PresenterManager.Get<CarPresenter>();
        }
        protected override void AfterShow()
        {
            base.AfterShow();

            InitUI();
            RefreshUI();

            // Subscribing here and unsubscribing in BeforeClose keeps exactly one registration per
            // open window.
            Game.EventManager.Subscribe(GameEventArgs<BuyCarSucceesEventArgs>.EventId, BuyCarSuccessEventCB);
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();

            Game.EventManager.Unsubscribe(GameEventArgs<BuyCarSucceesEventArgs>.EventId, BuyCarSuccessEventCB);
        }



        protected void CloseUI()
        {
            // Clearing the selection means the next show marks no row as selected.
            selectedCarId = 0;
            Close();
        }

        protected void InitUI()
        {
            var confs = carPrestr.CarConfs;
            for (int i = 0; i < confs.Count; i++)
            {
                var conf = confs[i];
                // Rows are reused across shows, so a new clone is made only when there are more
                // configs than existing children.
                if (i >= content.childCount)
                {
                    Instantiate(template, content);
                }
                var item = content.GetChild(i);

                var prcStr = GameMath.EaseExeToStr(conf.Level.ToString());
                item.Find<Text>("Name").text = conf.Name ?? "";
                item.Find<Text>("Price").text = prcStr ?? "";

                // Because rows are reused, old click handlers must be dropped, or one click would
                // fire once for every earlier show.
                item.Find<Button>("BuyBtn").onClick.RemoveAllListeners();
                item.Find<Button>("BuyBtn").onClick.AddListener(() =>
                {
                    carPrestr.OnSelectedTarget(conf.Id);
                    Game.UIManager.Show<AcceptOrRejectUI>(false);
                });

                Utility.SetActive(item.Find("Selected"), selectedCarId == conf.Id);
                // Sprite loads finish asynchronously, so the icon is set in the callback, possibly
                // after the row is already visible.
                Addressables.LoadAsset<Sprite>(conf.IconCheck).Completed += h =>
                {
                    item.Find<Image>("Icon_check").sprite = h.Result;
                    item.Find<Image>("Icon_check").SetNativeSize();
                };
                Addressables.LoadAsset<Sprite>(conf.IconUnCheck).Completed += h =>
                {
                    item.Find<Image>("Icon_uncheck").sprite = h.Result;
                    item.Find<Image>("Icon_uncheck").SetNativeSize();
                };
                Utility.SetActive(item, true);
            }
        }

        protected void RefreshUI()
        {
            moneyText.text = GameMath.EaseExeToStr(carPrestr.TradeInfo.Value.Money.ToString());

            for (int i = 0; i < content.childCount; i++)
            {
                // Child i is assumed to match CarConfs[i], the order InitUI created them in.
                bool isSelected = selectedCarId == carPrestr.CarConfs[i].Id;
                bool isBought = carPrestr.CurrGameLevels.Any(a => a.CarId == carPrestr.CarConfs[i].Id);

               var buyTime = buyCarPrestr.Achievements.FirstOrDefault(a => a.CarId == carPrestr.CarConfs[i].Id).GetTime;
                bool isUnlock = carPrestr.CheckCarIsUnlock(carPrestr.CarConfs[i].Id);

                // For example, an unlocked car that is bought but not selected shows the check
                // icon, while a locked car shows the uncheck icon even when selected.
                var isShow = isUnlock && (isSelected || isBought);


                var item = content.GetChild(i);
                Utility.SetActive(item.Find("Icon_check"), isShow);
                Utility.SetActive(item.Find("Icon_uncheck"), !isShow);

                Utility.SetActive(item.Find("Price"), isUnlock);
                Utility.SetActive(item.Find<Image>("Unlock"), !isUnlock);

                // The buy button disappears once any entry in CurrGameLevels has this car's id.
                Utility.SetActive(item.Find<Button>("BuyBtn"), !isBought);
            }
        }

        public void BuyCarSuccessEventCB(object send, GameEventArgs e)
        {
            buyCarSuccess = true;
            RefreshUI();
        }
    }
}
