/*
 * Quantity dialog for buying or selling one goods item through BuyCarPresenter. Initialize must
 * run before the window shows: it stores the item id and the mode, then looks up the goods config,
 * the market entry and the held entry. AfterShow wires the trade button for that mode, seeds the
 * quantity and loads the icon. The quantity lives as text in numText, and the plus and minus
 * buttons, the slider and manual edits all rewrite that text and then call RefreshUI, which
 * derives the slider position and, when selling, the profit tip. Any state-change event closes the
 * dialog, and BeforeClose clears the stored item.
 */
using DG.Tweening;
using System.Linq;
using TMPro;
using Velrezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.AddressableAssets;

namespace Girl
{
    public class ShoppingUI : BaseUI, IInitializer<int, bool>
    {
        [AutoRef] protected Image itemImg;
        [AutoRef] protected Text tipsText;
        [AutoRef] protected TMP_InputField numText;
        [AutoRef] protected Slider slider;
        [AutoRef] protected Button transBtn;
        [AutoRef] protected Button cancelBtn;
        [AutoRef] protected Button addBtn;
        [AutoRef] protected Button subBtn;

        protected BuyCarPresenter buyCarPrestr;

        /// <summary>
        /// Holds -1 after close until Initialize sets it again.
        /// </summary>
        protected int currItemId;
        /// <summary>
        /// Market entry for the item, or null when the market does not list it. Its Price is the
        /// sale price when selling and the unit cost that AddNum checks when buying.
        /// </summary>
        protected CarInfo sellItem;
        /// <summary>
        /// Held entry: its Count caps sell quantities and its Price is the cost basis used for
        /// profit.
        /// </summary>
        protected CarInfo storeItem;
        protected GoodsConfData goodsConf;//物品表
        protected bool isBuy;

        protected override void AfterInit()
        {
            base.AfterInit();

            cancelBtn.onClick.AddListener(Close);
            addBtn.onClick.AddListener(AddNum);
            subBtn.onClick.AddListener(SubNum);
            slider.onValueChanged.AddListener(OnSlider);
            numText.onEndEdit.AddListener(OnEditNum);

            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
        }

        public void Initialize(int itemId, bool isBuy)
        {
            this.currItemId = itemId;
            this.isBuy = isBuy;

            goodsConf = buyCarPrestr.GoodsConfs.FirstOrDefault(i => i.Id == currItemId);
            if (goodsConf == null)
            {
                // An unknown id leaves goodsConf null, and AfterShow then closes the dialog at
                // once.
                return;
            }

            sellItem = buyCarPrestr.Sells.FirstOrDefault(i => i.Id == currItemId);
            storeItem = buyCarPrestr.Items.FirstOrDefault(i => i.Id == currItemId);
        }

        protected override void AfterShow()
        {
            base.AfterShow();

            if (goodsConf == null)
            {
                Close();
                return;
            }

            // The same button serves both modes, so earlier handlers are removed first; otherwise
            // buy and sell handlers would stack across shows.
            transBtn.onClick.RemoveAllListeners();
            if (isBuy)
            {

                transBtn.onClick.AddListener(OnBuy);
                transBtn.transform.Find<Text>("Text").text = "买入";


                // Buy mode starts at GetMaxBuyCount's value, and the tip below repeats that same
                // number.
                numText.text = buyCarPrestr.GetMaxBuyCount(currItemId).ToString();
                tipsText.text = "你最多可以购买" + numText.text + "个" + goodsConf.Name;
                // The icon loads asynchronously, so the sprite may appear after the rest of the
                // dialog is filled in.
                Addressables.LoadAsset<Sprite>(goodsConf.SellIcon).Completed += (h) =>
                {
                    itemImg.sprite = h.Result;
                };
            }
            else
            {
                transBtn.onClick.AddListener(OnSell);
                transBtn.transform.Find<Text>("Text").text = "卖出";
                // Sell mode starts with the whole held stack.
                numText.text = storeItem.Count.ToString();
                Addressables.LoadAsset<Sprite>(goodsConf.StoreIcon).Completed += (h) =>
                {
                    itemImg.sprite = h.Result;
                };
            }

            RefreshUI();

            Game.EventManager.Subscribe(GameEventArgs<GoToStateArgs>.EventId, OnClose);
        }

        protected void RefreshUI()
        {
            if (isBuy)
            {
                // The slider shows the quantity as a fraction of the maximum, so 3 of 12 gives
                // 0.25. A zero maximum pins it to 0 instead of dividing by zero.
                slider.value = buyCarPrestr.GetMaxBuyCount(currItemId) > 0 ? (float.Parse(numText.text) / buyCarPrestr.GetMaxBuyCount(currItemId)) : 0;
            }
            else
            {
                if (sellItem == null)
                {
                    tipsText.text = "市场没有这种货物，你无法出售";
                }
                else
                {
                    // Per-unit result of selling at the market price against the held price. A
                    // market price of 150 and a held price of 120 give 30 profit; a negative or
                    // zero result uses the loss wording.
                    var unitProfit = sellItem.Price - storeItem.Price;
                    // The count for the total is clamped to the range 0 to the held count, so 30
                    // per unit over 4 units shows a total of 120.
                    var sellCount = Mathf.Clamp(int.Parse(numText.text), 0, storeItem.Count);
                    tipsText.text = unitProfit > 0 ? string.Format("单件盈利{0},卖出总盈利{1}", unitProfit, GameMath.EaseExeToStr((unitProfit * sellCount).ToString())) : string.Format("单件亏损{0},卖出总亏损{1}", unitProfit, GameMath.EaseExeToStr((unitProfit * sellCount).ToString()));
                }

                // The same fraction logic as buy mode, measured against the held count.
                slider.value = storeItem.Count > 0 ? (float.Parse(numText.text) / storeItem.Count) : 0;
            }

        }

        protected override void BeforeClose()
        {
            base.BeforeClose();

            // With goodsConf cleared, a later show without a fresh Initialize closes immediately.
            this.currItemId = -1;
            sellItem = null;
            storeItem = null;
            goodsConf = null;
            isBuy = false;

            // Matches the subscription made in AfterShow.
            Game.EventManager.Unsubscribe(GameEventArgs<GoToStateArgs>.EventId, OnClose);
        }

        protected void OnBuy()
        {
            // The text field, not the slider, is the one source of the quantity.
            var num = int.Parse(numText.text);
            if (num <= 0)
            {
                return;
            }

            if (buyCarPrestr.TryBuyItem(currItemId, num, out var tips))
            {
                Close();
            }
            else
            {
                // On failure the entered count is kept and the presenter's reason replaces the
                // tip.
                numText.text = num.ToString();
                tipsText.text = tips;
            }
        }

        protected void OnSell()
        {
            if (buyCarPrestr.TrySellItem(currItemId, int.Parse(numText.text), out var tips))
            {
                Close();
            }
            else
            {
                // After a failed sale the quantity is reset to what is now held. If the item is
                // gone, the text is left as it was.
                var item = buyCarPrestr.Items.FirstOrDefault(i => i.Id == currItemId);
                if (item == null)
                {
                    return;
                }

                numText.text = item.Count.ToString();
                tipsText.text = tips;
            }
        }

        protected void AddNum()
        {
            if (isBuy)
            {
                var sell = buyCarPrestr.Sells.FirstOrDefault(i => i.Id == currItemId);
                if (sell == null)
                {
                    return;
                }

                var num = int.Parse(numText.text);
                // Stops at the last unit current money covers. With price 40 and money 100,
                // stepping from 2 would cost 120, so 2 is the highest value reached.
                if ((num + 1) * sell.Price > buyCarPrestr.Money)
                {
                    return;
                }

                numText.text = (num + 1).ToString();
            }
            else
            {
                var item = buyCarPrestr.Items.FirstOrDefault(i => i.Id == currItemId);
                if (item == null)
                {
                    return;
                }

                var num = int.Parse(numText.text);
                // Selling cannot step past the held count.
                if (num + 1 > item.Count)
                {
                    return;
                }

                numText.text = (num + 1).ToString();
            }

            RefreshUI();
        }

        protected void SubNum()
        {
            var num = int.Parse(numText.text);
            // This button never takes the quantity below zero.
            if (num <= 0)
            {
                return;
            }

            numText.text = (num - 1).ToString();

            RefreshUI();
        }

        /// <summary>
        /// An empty or non-numeric field counts as 0; numbers above the buy or held maximum are
        /// cut down to it.
        /// </summary>
        protected void OnEditNum(string value)
        {
            if (!int.TryParse(value, out var num))
            {
                num = 0;
            }

            if (isBuy)
            {
                var maxCount = buyCarPrestr.GetMaxBuyCount(currItemId);
                // Typed values above the maximum are cut down, so 50 with a maximum of 12 becomes
                // 12.
                num = Mathf.Min(num, maxCount);
                numText.text = num.ToString();
            }
            else
            {
                var item = buyCarPrestr.Items.FirstOrDefault(i => i.Id == currItemId);
                if (item == null)
                {
                    return;
                }

                num = Mathf.Min(num, item.Count);
                numText.text = num.ToString();
            }

            RefreshUI();
        }

        protected void OnSlider(float value)
        {
            if (isBuy)
            {
                // In buy mode, slider moves do nothing when the market has no entry for the item.
                var sell = buyCarPrestr.Sells.FirstOrDefault(i => i.Id == currItemId);
                if (sell == null)
                {
                    return;
                }

                var maxCount = buyCarPrestr.GetMaxBuyCount(currItemId);
                // Maps the fraction back to a whole count: 0.26 of 12 is 3.12, which rounds to 3.
                // RefreshUI then writes 3/12 = 0.25 back to the slider, and Unity's value setter
                // raises this handler again. That second pass gives 3 again, so the cycle ends
                // there.
                var num = Mathf.RoundToInt(value * maxCount);
                numText.text = num.ToString();
            }
            else
            {
                var item = buyCarPrestr.Items.FirstOrDefault(i => i.Id == currItemId);
                if (item == null)
                {
                    return;
                }

                var num = Mathf.RoundToInt(value * item.Count);
                numText.text = num.ToString();
            }

            RefreshUI();
        }

        /// <summary>
        /// Has the event-callback signature; any state transition dismisses the dialog.
        /// </summary>
        protected void OnClose(object send, GameEventArgs e)
        {
            this.Close();
        }
    }
}
