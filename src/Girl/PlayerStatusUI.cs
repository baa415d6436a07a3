/*
 * Shows five player stats (stamina, charm, EQ, love, IQ) as sliders with numeric labels. Refresh
 * divides each stat from PlayerPresenter by 100 to get the slider value, and each slider's change
 * listener turns the value back into a whole number, so 73 becomes 0.73 and then the text "73".
 * While shown, a change event for any stat pops a tip with the changed amount and redraws all five
 * sliders.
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
    public class PlayerStatusUI : BaseUI
    {
        [AutoRef] private Slider staminaSlider;
        [AutoRef] private Slider charmSlider;
        [AutoRef] private Slider EQSlider;
        [AutoRef] private Slider loveSlider;
        [AutoRef] private Slider IQSlider;
        [AutoRef] private Text staminaText;
        [AutoRef] private Text charmText;
        [AutoRef] private Text EQText;
        [AutoRef] private Text loveText;
        [AutoRef] private Text IQText;
        private PlayerPresenter playerPresenter;

        protected override void AfterInit()
        {
            base.AfterInit();
            // Labels are written only by these listeners, which Unity calls when a slider's value
            // changes; ToString("0") rounds, so 0.456 becomes 45.6 and shows as "46".
            staminaSlider.onValueChanged.AddListener((float value) => { staminaText.text = (value * 100).ToString("0"); });
            charmSlider.onValueChanged.AddListener((float value) => { charmText.text = (value * 100).ToString("0"); });
            EQSlider.onValueChanged.AddListener((float value) => { EQText.text = (value * 100).ToString("0"); });
            loveSlider.onValueChanged.AddListener((float value) => { loveText.text = (value * 100).ToString("0"); });
            IQSlider.onValueChanged.AddListener((float value) => { IQText.text = (value * 100).ToString("0"); });
            playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            Refresh();
            // These subscriptions are paired one for one with the unsubscriptions in BeforeClose.
            Game.EventManager.Subscribe(RoleStaminaEventArgs.EventId, OnStaminaChange);
            Game.EventManager.Subscribe(RoleEQEventArgs.EventId, OnEQChange);
            Game.EventManager.Subscribe(RoleIQEventArgs.EventId, OnIQChange);
            Game.EventManager.Subscribe(RoleCharmEventArgs.EventId, OnCharmChange);
            Game.EventManager.Subscribe(RoleLoveEventArgs.EventId, OnLoveChange);
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            Game.EventManager.Unsubscribe(RoleStaminaEventArgs.EventId, OnStaminaChange);
            Game.EventManager.Unsubscribe(RoleEQEventArgs.EventId, OnEQChange);
            Game.EventManager.Unsubscribe(RoleIQEventArgs.EventId, OnIQChange);
            Game.EventManager.Unsubscribe(RoleCharmEventArgs.EventId, OnCharmChange);
            Game.EventManager.Unsubscribe(RoleLoveEventArgs.EventId, OnLoveChange);
        }

        public void Refresh()
        {
            // The cast to float comes before the division, so a stat of 45 gives 0.45 rather than
            // integer 0.
            staminaSlider.value = (float) playerPresenter.GetStamina() / 100;
            charmSlider.value = (float) playerPresenter.GetCharm() / 100;
            EQSlider.value = (float) playerPresenter.GetEQ() / 100;
            loveSlider.value = (float) playerPresenter.GetLove() / 100;
            IQSlider.value = (float) playerPresenter.GetIQ() / 100;
        }

        public void OnStaminaChange(object sender, GameEventArgs e)
        {
            // The event is cast with as; the tip shows Amount, the change carried by the event,
            // and then every slider is redrawn from the presenter, not just stamina.
            RoleStaminaEventArgs args = e as RoleStaminaEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType, int>(RewardType.Stamina, args.Amount);
            Refresh();
        }

        public void OnEQChange(object sender, GameEventArgs e)
        {
            // Same pattern as OnStaminaChange, with the EQ tip type and event.
            RoleEQEventArgs args = e as RoleEQEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType, int>(RewardType.EQ, args.Amount);
            Refresh();
        }

        public void OnIQChange(object sender, GameEventArgs e)
        {
            RoleIQEventArgs args = e as RoleIQEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType, int>(RewardType.IQ, args.Amount);
            Refresh();
        }

        public void OnCharmChange(object sender, GameEventArgs e)
        {
            RoleCharmEventArgs args = e as RoleCharmEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType, int>(RewardType.Charm, args.Amount);
            Refresh();
        }

        public void OnLoveChange(object sender, GameEventArgs e)
        {
            RoleLoveEventArgs args = e as RoleLoveEventArgs;
            Game.UIManager.Show<TipsPopupUI, RewardType, int>(RewardType.Love, args.Amount);
            Refresh();
        }
    }
}
