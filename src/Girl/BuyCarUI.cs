/*
 * Drives the main car-trading screen. It reads sell offers, stored goods, money, rounds and
 * capacity from BuyCarPresenter, draws them into pooled list entries, and turns button clicks into
 * presenter calls or other windows. AfterInit wires the buttons once and caches the templates.
 * AfterShow syncs the button layout, redraws, copies the player avatar, then subscribes to the
 * game events that trigger redraws. BeforeClose drops the same six subscriptions, so a closed
 * window receives no callbacks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velrezo;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Girl
{
    public class BuyCarUI : BaseUI
    {
        #region 绑定的对象

        [AutoRef]
        protected Button taobaoBtn;
        [AutoRef]
        protected Button pinxixiBtn;
        [AutoRef]
        protected Button ababaBtn;
        [AutoRef]
        protected Button pifaBtn;

        [AutoRef]
        protected Button closeBtn;
        [AutoRef]
        protected Button addCapacityBtn;
        [AutoRef]
        protected Button helpBtn;
        [AutoRef]
        protected Button buyRecordBtn;
        [AutoRef]
        protected Button startBtn;
        [AutoRef]
        protected Button restartBtn;
        [AutoRef]
        protected Button buyCarBtn;

        [AutoRef]
        protected Transform sellBar;
        [AutoRef]
        protected Transform storeBar;
        [AutoRef]
        protected Transform message;
        [AutoRef]
        protected Transform tradePanel;
        [AutoRef]
        protected Transform dialog;

        [AutoRef]
        protected Image hairTail;
        [AutoRef]
        protected Image grasses;
        [AutoRef]
        protected Image leg;
        [AutoRef]
        protected Image cloth;
        [AutoRef]
        protected Image shoe;
        [AutoRef]
        protected Image face;
        [AutoRef]
        protected Image hairFront;

        [AutoRef]
        protected TextMeshProUGUI capacityText;
        [AutoRef]
        protected Text timeText;
        [AutoRef]
        protected Text cashText;

        /// <summary>
        /// Hidden prototypes found under sellBar and storeBar by the child name "Template"; every
        /// list entry is a clone of one of them.
        /// </summary>
        protected Transform sellTemplate;
        protected Transform storeTemplate;
        /// <summary>
        /// Pools of cloned entries, indexed like the presenter's lists. They only grow: surplus
        /// entries are hidden rather than destroyed, so a list that shrinks from 5 to 3 keeps two
        /// inactive clones for reuse.
        /// </summary>
        protected List<Transform> sellItems;
        protected List<Transform> storeItems;

        public int stateId; //0：淘宝 1：拼一下 2：叭啦啦 3：批发市场

        /// <summary>
        /// Maps an item's Level to a rich-text color name or hex code; a Level outside 0–4 makes
        /// the indexer throw KeyNotFoundException during RefreshUI.
        /// </summary>
        public Dictionary<int, string> PriceColor = new Dictionary<int, string>{
            {0,"green" },//绿色
            {1,"#00CFFF" },//蓝色
            {2,"white" },//白色
            {3,"yellow" },//金色
            {4,"#FF9A00" }//橙黄
        };//商品价格颜色

        #endregion

        #region 常量

        /// <summary>
        /// Rich-text round counter; RefreshUI fills {0} with the presenter's Round, so Round 5
        /// shows a red 5.
        /// </summary>
        private const string timeStr = "结束还有<color=red>{0}</color>回合";

        #endregion


        #region 变量

        private BuyCarPresenter buyCarPrestr;
        private PlayerPresenter playerPrestr;

        #endregion



        protected override void AfterInit()
        {
            base.AfterInit();

            closeBtn.onClick.AddListener(() => { Close(); });
            addCapacityBtn.onClick.AddListener(() => { Game.UIManager.Show<ADCapacityUI>(); });

            taobaoBtn.onClick.AddListener(() => { GotoState(0); });
            pinxixiBtn.onClick.AddListener(() => { GotoState(1); });
            ababaBtn.onClick.AddListener(() => { GotoState(2); });
            pifaBtn.onClick.AddListener(() => { GotoState(3); });

            helpBtn.onClick.AddListener(() => { Game.UIManager.Show<TutorialUI>(); });
            buyRecordBtn.onClick.AddListener(() => { Game.UIManager.Show<BuyRecordUI>(); });
            // Asks the presenter to start a game, then opens the starting-money window.
            startBtn.onClick.AddListener(() => { buyCarPrestr.TryStartGame(); Game.UIManager.Show<InitMoneyUI>(); });
            restartBtn.onClick.AddListener(() => { Game.UIManager.Show<RestartBuyCarUI>(); });
            buyCarBtn.onClick.AddListener(() => { Game.UIManager.Show<CarShopUI>(); });

            // The templates are hidden at once so only clones ever show; the pools start empty and
            // RefreshUI fills them lazily.
            sellTemplate = sellBar.Find("Template");
            storeTemplate = storeBar.Find("Template");
            Utility.SetActive(sellTemplate, false);
            Utility.SetActive(storeTemplate, false);
            sellItems = new List<Transform>();
            storeItems = new List<Transform>();

            // Fetched here because AfterShow and every event callback read this presenter.
            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
        }


        protected override void AfterShow()
        {
            base.AfterShow();

            // A new player gets the tutorial opened automatically by firing the help button's own
            // click handler.
            if (buyCarPrestr.BuyCarInfo.Value.IsNewPlayer) { helpBtn.onClick?.Invoke(); }

            // ResetUI must run before RefreshUI: it hides every pooled entry, and RefreshUI then
            // reactivates only the entries backed by data.
            ResetUI(buyCarPrestr.BuyCarInfo.Value.HaveGame);
            RefreshUI();
            RefreshPlayer();

            // Each subscription here has a matching Unsubscribe in BeforeClose; adding one without
            // the other leaves a handler bound to a closed window.
            Game.EventManager.Subscribe(GameEventArgs<OnBuyCarArgs>.EventId, OnStartGame);
            Game.EventManager.Subscribe(GameEventArgs<GoToStateArgs>.EventId, OnGoToState);
            Game.EventManager.Subscribe(GameEventArgs<MoneyChangeEventArgs>.EventId, MoneyChangeCB);
            Game.EventManager.Subscribe(GameEventArgs<AddCapacityEventArgs>.EventId, AddPocketCB);
            Game.EventManager.Subscribe(GameEventArgs<ChangePriceEventArgs>.EventId, ReceiveMessage);
            Game.EventManager.Subscribe(GameEventArgs<BuyCarOverEventArgs>.EventId, GameOverEventCb);
        }


        protected override void BeforeClose()
        {
            base.BeforeClose();

            Game.EventManager.Unsubscribe(GameEventArgs<OnBuyCarArgs>.EventId, OnStartGame);
            Game.EventManager.Unsubscribe(GameEventArgs<GoToStateArgs>.EventId, OnGoToState);
            Game.EventManager.Unsubscribe(GameEventArgs<AddCapacityEventArgs>.EventId, AddPocketCB);
            Game.EventManager.Unsubscribe(GameEventArgs<MoneyChangeEventArgs>.EventId, MoneyChangeCB);
            Game.EventManager.Unsubscribe(GameEventArgs<ChangePriceEventArgs>.EventId, ReceiveMessage);
            Game.EventManager.Unsubscribe(GameEventArgs<BuyCarOverEventArgs>.EventId, GameOverEventCb);
        }


        protected void GotoState(int stateIndex)
        {
            // A click on the tab of the current state does nothing, so the presenter only receives
            // real switches; the redraw comes later through the GoToStateArgs event.
            if (buyCarPrestr.TradeInfo.Value.CurrStateId == stateIndex) { return; }
            buyCarPrestr.TryGoToState(stateIndex);
        }


        protected void RefreshUI()
        {
            timeText.text = timeStr.Format(buyCarPrestr.Round.ToString());
            cashText.text = GameMath.EaseExeToStr(buyCarPrestr.Money.ToString());

            sellItems.ForEach(i => { Utility.SetActive(i, false); });
            storeItems.ForEach(i => { Utility.SetActive(i, false); });
            // Shows used/total, where used is the sum of item counts rather than the number of
            // item kinds: counts 2 and 3 with Capacity 10 give "5/10".
            capacityText.text = $"{buyCarPrestr.Items.Sum(i => { return i.Count; })}" +
                $"/{buyCarPrestr.Capacity}";

            for (int i = 0; i < buyCarPrestr.Sells.Count; i++)
            {
                // A clone is made only when the pool is shorter than the data, so entry i is
                // reused across refreshes.
                if (i >= sellItems.Count)
                {
                    sellItems.Add(GameObject.Instantiate(sellTemplate, sellBar));
                }
                var itemInfo = buyCarPrestr.Sells[i];
                var item = sellItems[i];

                // Matches the offer to its goods config by Id; FirstOrDefault yields null when no
                // config matches, and reading SellIcon then throws.
                var confData = buyCarPrestr.GoodsConfs.FirstOrDefault(conf => { return conf.Id == itemInfo.Id; });
                // The icon loads asynchronously. The callback captures this iteration's item, so
                // the sprite lands on the right entry whenever loading finishes, which may be
                // after the rest of the refresh.
                Addressables.LoadAsset<Sprite>(confData.SellIcon).Completed +=
                    (handle) =>
                    {
                        item.Find<Image>("ItemBtn").sprite = handle.Result;
                    };

                item.Find<TextMeshProUGUI>("Price").text = $"<color={PriceColor[itemInfo.Level]}>{itemInfo.Price}</color>";
                // Pooled entries keep their listeners between refreshes, so the listeners are
                // cleared first; otherwise one click would open ShoppingUI once per past refresh,
                // with stale ids.
                item.Find<Button>("ItemBtn").onClick.RemoveAllListeners();
                // The true flag marks an entry from the sell list; store entries pass false.
                item.Find<Button>("ItemBtn").onClick.AddListener(() => { Game.UIManager.Show<ShoppingUI, int, bool>(itemInfo.Id, true); });
                Utility.SetActive(item, true);
            }

            for (int i = 0; i < buyCarPrestr.Items.Count; i++)
            {
                if (i >= storeItems.Count)
                {
                    storeItems.Add(GameObject.Instantiate(storeTemplate, storeBar));
                }
                var itemInfo = buyCarPrestr.Items[i];
                var item = storeItems[i];

                var confData = buyCarPrestr.GoodsConfs.FirstOrDefault(conf => { return conf.Id == itemInfo.Id; });
                Addressables.LoadAsset<Sprite>(confData.StoreIcon).Completed +=
                    (handle) =>
                    {
                        item.Find<Image>("ItemBtn").sprite = handle.Result;
                    };

                item.Find<TextMeshProUGUI>("Price").text = $"<color={PriceColor[itemInfo.Level]}>{itemInfo.Price}</color>";
                // Store entries also show how many units are held.
                item.Find<TextMeshProUGUI>("Count").text = itemInfo.Count.ToString();
                item.Find<Button>("ItemBtn").onClick.RemoveAllListeners();
                item.Find<Button>("ItemBtn").onClick.AddListener(() => { Game.UIManager.Show<ShoppingUI, int, bool>(itemInfo.Id, false); });
                Utility.SetActive(item, true);
            }

            // Each market tab takes the sprite of its "enable" child when it is the current state,
            // and the sprite of its "disable" child otherwise.
            taobaoBtn.GetComponent<Image>().sprite = buyCarPrestr.TradeInfo.Value.CurrStateId == 0 ? taobaoBtn.transform.Find<Image>("enable").sprite : taobaoBtn.transform.Find<Image>("disable").sprite;
            pinxixiBtn.GetComponent<Image>().sprite = buyCarPrestr.TradeInfo.Value.CurrStateId == 1 ? pinxixiBtn.transform.Find<Image>("enable").sprite : pinxixiBtn.transform.Find<Image>("disable").sprite;
            ababaBtn.GetComponent<Image>().sprite = buyCarPrestr.TradeInfo.Value.CurrStateId == 2 ? ababaBtn.transform.Find<Image>("enable").sprite : ababaBtn.transform.Find<Image>("disable").sprite;
            pifaBtn.GetComponent<Image>().sprite = buyCarPrestr.TradeInfo.Value.CurrStateId == 3 ? pifaBtn.transform.Find<Image>("enable").sprite : pifaBtn.transform.Find<Image>("disable").sprite;
        }


        /// <summary>
        /// Handles OnBuyCarArgs: opens the starting-money window, then re-syncs the buttons to
        /// HaveGame before redrawing.
        /// </summary>
        protected void OnStartGame(object send, GameEventArgs e)
        {
            Game.UIManager.Show<InitMoneyUI>();
            ResetUI(buyCarPrestr.BuyCarInfo.Value.HaveGame);
            RefreshUI();
        }
        /// <summary>
        /// Switches between the idle and in-game layouts. With enable true the market tabs and the
        /// car shop are clickable and Restart replaces Start; with false the tabs lock and only
        /// Start shows. It also hides all pooled entries, so a RefreshUI must follow to show any
        /// data.
        /// </summary>
        protected void ResetUI(bool enable)
        {
            taobaoBtn.interactable = enable;
            pinxixiBtn.interactable = enable;
            ababaBtn.interactable = enable;
            pifaBtn.interactable = enable;

            buyCarBtn.interactable = enable;

            Utility.SetActive(startBtn, !enable);
            Utility.SetActive(restartBtn, enable);

            sellItems.ForEach(i => { Utility.SetActive(i, false); });
            storeItems.ForEach(i => { Utility.SetActive(i, false); });
        }
        /// <summary>
        /// Switching state, changing money and adding capacity each trigger a full redraw of lists,
        /// counters and tabs.
        /// </summary>
        protected void OnGoToState(object send, GameEventArgs e)
        {

            RefreshUI();
        }
        protected void MoneyChangeCB(object send, GameEventArgs e)
        {
            RefreshUI();
        }
        protected void AddPocketCB(object send, GameEventArgs e)
        {
            RefreshUI();
        }

        /// <summary>
        /// Mirrors the avatar from the PlayerRole UI, created if missing, into this screen's
        /// layers. For grasses, leg and shoe the enabled flag is copied too, so a part hidden there
        /// is hidden here.
        /// </summary>
        protected void RefreshPlayer()
        {
            var playerRole = Game.UIManager.GetOrCreate<PlayerRole>();

            hairTail.sprite = playerRole.hairTail.sprite;
            hairFront.sprite = playerRole.hairFront.sprite;
            grasses.sprite = playerRole.grasses.sprite;
            grasses.enabled = playerRole.grasses.enabled;
            leg.sprite = playerRole.leg.sprite;
            leg.enabled = playerRole.leg.enabled;
            cloth.sprite = playerRole.cloth.sprite;
            shoe.sprite = playerRole.shoe.sprite;
            shoe.enabled = playerRole.shoe.enabled;
            face.sprite = playerRole.face.sprite;
        }


        /// <summary>
        /// Puts the text carried by a price-change event into the message line; the cast uses as,
        /// so other argument types would give null.
        /// </summary>
        protected void ReceiveMessage(object send, GameEventArgs e)
        {
            ChangePriceEventArgs args = e as ChangePriceEventArgs;
            message.GetComponent<Text>().text = args.Message;
        }

        /// <summary>
        /// At game over only the button layout is reset and the entries are hidden; nothing is
        /// redrawn until another event or the next show.
        /// </summary>
        protected void GameOverEventCb(object send, GameEventArgs e)
        {
            ResetUI(buyCarPrestr.BuyCarInfo.Value.HaveGame);
        }
    }

}
