/*
 * Shows the endings screen: a scrollable list of every configured ending, plus an optional detail
 * panel for one ending, both filled from the player's ending book. AfterInit caches the player and
 * game-end presenters and wires both buttons to Close, so Initialize, which reads the player
 * presenter, depends on AfterInit having run. Initialize fills the detail panel for a non-negative
 * ending code, AfterShow builds or refreshes the list, and BeforeClose hides the detail panel
 * again. The ending book maps an ending id to four stats, read as EQ, charm, love and knowledge at
 * indexes 0 to 3.
 */
using System.Linq;
using Velrezo;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Girl
{
    //结局界面
    public class EndingUI : BaseUI, IInitializer<int>
    {
        [Velrezo.AutoRef] 
        protected Button closeBtn;
        [Velrezo.AutoRef]
        protected ScrollRect endingScrollView;
        [Velrezo.AutoRef]
        protected Transform content;
        [Velrezo.AutoRef]
        protected Transform endingItem;
        [Velrezo.AutoRef]
        protected Transform ending;
        [Velrezo.AutoRef]
        protected Text endingTitle;
        [Velrezo.AutoRef]
        protected Text endingDiscription;
        [Velrezo.AutoRef]
        protected Text EQCount;
        [Velrezo.AutoRef]
        protected Text IQCount;
        [Velrezo.AutoRef]
        protected Text charmCount;
        [Velrezo.AutoRef]
        protected Text loveCount;
        [Velrezo.AutoRef]
        protected Button resetBtn;

        /// <summary>
        /// Holds one list item per ending config, in the same order as EndingConfs, so index i in
        /// both refers to the same ending.
        /// </summary>
        protected List<Transform> itemsPool;
        protected PlayerPresenter playerPresenter;
        protected GameEndPresenter gameEndPresenter;

        protected override void AfterInit()
        {
            base.AfterInit();
            itemsPool = new List<Transform>();
            closeBtn.onClick.AddListener(Close);
            playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
            gameEndPresenter=Game.PresenterManager.Get<GameEndPresenter>();

            resetBtn.onClick.AddListener(Close);
        }

        public void Initialize(int endingCode)
        {
            Debug.Log($"结局{endingCode}");
            // A negative code leaves the detail panel hidden, so only the list is shown.
            if (endingCode < 0) return;
            ending.gameObject.SetActive(true);

            var conf = Game.ConfigManager.Get<EndingConf>().FirstOrDefault(i => i.Id == endingCode);
            if (conf == null) return;
            endingTitle.text = conf.Name;
            endingDiscription.text = conf.Discription;
            EQCount.text = "情商: " + playerPresenter.PlayerInfo.Value.EndingBook[endingCode][0];
            IQCount.text = "知识: " + playerPresenter.PlayerInfo.Value.EndingBook[endingCode][3];
            charmCount.text = "魅力: " + playerPresenter.PlayerInfo.Value.EndingBook[endingCode][1];
            loveCount.text = "好感: " + playerPresenter.PlayerInfo.Value.EndingBook[endingCode][2];
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            CreateItem();
        }
        protected override void BeforeClose()
        {
            base.BeforeClose();
            ending.gameObject.SetActive(false);
        }
        protected virtual void CreateItem()
        {
            // Items are instantiated from the endingItem template only while the pool is smaller
            // than the config list; once it is filled, later shows only refresh the existing
            // items.
            if (itemsPool.Count >= gameEndPresenter.EndingConfs.Count)
            {
                RefreshItem();
                return;
            }
            for (int i = 0; i < gameEndPresenter.EndingConfs.Count; i++)
            {
                var conf = gameEndPresenter.EndingConfs[i];
                var item = Instantiate(endingItem, content);

                item.SetActive(true);
                item.Find<Text>("EndingName").text = conf.Name;
                item.Find<Text>("EndDisc").text = conf.Discription;

                itemsPool.Add(item);
            }
            RefreshItem();
        }
        protected virtual void RefreshItem()
        {
            var data = playerPresenter.PlayerInfo.Value.EndingBook;

            // DetachChildren empties content so the two loops below can re-add the items in a new
            // order: endings in the book first, then the rest, each group in config order. For
            // configs with ids 1, 2 and 3 and a book holding only 2, the list reads 2, 1, 3.
            content.DetachChildren();

            for (int i = 0; i < gameEndPresenter.EndingConfs.Count; i++)
            {
                var conf = gameEndPresenter.EndingConfs[i];

                if (data.ContainsKey(conf.Id)) 
                {
                    var item = itemsPool[i];
                    item.SetParent(content);
                    // SetParent keeps the world position by default, which can change the local
                    // scale, so the scale is reset to one.
                    item.localScale = Vector3.one;
                    item.Find("Mask").SetActive(false);

                    item.Find<Text>("EQText").text = $"情商: {data[conf.Id][0]}";
                    item.Find<Text>("CharmText").text = $"魅力: {data[conf.Id][1]}";
                    item.Find<Text>("LoveText").text = $"好感: {data[conf.Id][2]}";
                    item.Find<Text>("IQText").text = $"知识: {data[conf.Id][3]}";
                }
            }

            for (int i = 0; i < gameEndPresenter.EndingConfs.Count; i++)
            {
                var conf = gameEndPresenter.EndingConfs[i];

                if (!data.ContainsKey(conf.Id))
                {
                    var item = itemsPool[i];
                    item.SetParent(content);
                    item.localScale = Vector3.one;
                    // Endings not in the book keep their stat texts unchanged and are covered by
                    // the mask.
                    item.Find("Mask").SetActive(true);
                }
            }
        }
    }
}
