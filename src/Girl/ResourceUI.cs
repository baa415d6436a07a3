/*
 * Top bar showing the day number and the Start and Life amounts held by PlayerPresenter. Its two
 * buttons, and shortage events received while shown, open BuySourceUI for the matching RewardType.
 * Start and Life change events pop a tip with the amount and redraw, while a day change only
 * redraws.
 */
using System;
using Velrezo;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Girl
{
    public class ResourceUI : BaseUI
    {
        [AutoRef] private Text titleText;
        [AutoRef] private Text startText;
        [AutoRef] private Text lifeText;
        [AutoRef] private Button startButton;
        [AutoRef] private Button lifeButton;

        private PlayerPresenter playerPresenter;
        private bool readRefresh = false;

        protected override void AfterInit()
        {
            base.AfterInit();
            // Each button opens the purchase popup for its own resource type.
            startButton.onClick.AddListener(() => { Game.UIManager.Show<BuySourceUI, RewardType>(RewardType.Start); });
            lifeButton.onClick.AddListener(() => { Game.UIManager.Show<BuySourceUI, RewardType>(RewardType.Life); });
            playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            RefreshUI();
            // Subscribed only while shown; BeforeClose removes the same six handlers.
            Game.EventManager.Subscribe(PlayerGameDayEventArgs.EventId, GameDayEventCB);
            Game.EventManager.Subscribe(PlayerStartEventArgs.EventId, StartEventCB);
            Game.EventManager.Subscribe(PlayerLifeEventArgs.EventId, LifeEventCB);
            Game.EventManager.Subscribe(PlayerStartShortEventArgs.EventId, StartShortEventCB);
            Game.EventManager.Subscribe(PlayerLifeShortEventArgs.EventId, LifeShortEventCB);
            Game.EventManager.Subscribe(PlayerStaminaShortEventArgs.EventId, StaminaShortEventCB);
        }
        protected override void BeforeClose()
        {
            base.BeforeClose();
            Game.EventManager.Unsubscribe(PlayerGameDayEventArgs.EventId, GameDayEventCB);
            Game.EventManager.Unsubscribe(PlayerStartEventArgs.EventId, StartEventCB);
            Game.EventManager.Unsubscribe(PlayerLifeEventArgs.EventId, LifeEventCB);
            Game.EventManager.Unsubscribe(PlayerStartShortEventArgs.EventId, StartShortEventCB);
            Game.EventManager.Unsubscribe(PlayerLifeShortEventArgs.EventId, LifeShortEventCB);
            Game.EventManager.Unsubscribe(PlayerStaminaShortEventArgs.EventId, StaminaShortEventCB);
        }

        public void RefreshUI()
        {
            // The title embeds the day number in {0}, so day 3 fills in 3.
            titleText.text = string.Format("变成妹子第{0}天", playerPresenter.GetGameDay());
            startText.text = playerPresenter.GetStart().ToString();
            lifeText.text = playerPresenter.GetLife().ToString();
        }

        #region 事件回调
        protected void GameDayEventCB(object sender, GameEventArgs e)
        {
            RefreshUI();
        }

        protected void StartEventCB(object sender, GameEventArgs e)
        {
            // The tip shows the event's Amount before the counts are redrawn from the presenter.
            PlayerStartEventArgs args = e as PlayerStartEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType, int>(RewardType.Start, args.Amount);
            RefreshUI();
        }

        protected void LifeEventCB(object sender, GameEventArgs e)
        {
            PlayerLifeEventArgs args = e as PlayerLifeEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType,int>(RewardType.Life,args.Amount);
            RefreshUI();
        }
        /// <summary>
        /// Shortage events do not redraw; they only open BuySourceUI for the missing resource,
        /// including Stamina, which this bar does not display.
        /// </summary>
        protected void StartShortEventCB(object sender, GameEventArgs e)
        {
            Game.UIManager.Show<BuySourceUI, RewardType>(RewardType.Start);
        }
        protected void LifeShortEventCB(object sender, GameEventArgs e)
        {
            Game.UIManager.Show<BuySourceUI, RewardType>(RewardType.Life);
        }
        protected void StaminaShortEventCB(object sender, GameEventArgs e)
        {
            Game.UIManager.Show<BuySourceUI, RewardType>(RewardType.Stamina);
        }
        #endregion
    }
}
