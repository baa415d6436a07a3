/*
 * Offers extra resources for watching a rewarded video. The window is configured with a
 * RewardType, shows only that reward's amount and a used/limit counter, and on click plays an ad
 * whose success callback grants the reward through PlayerPresenter or BuyCarPresenter. Initialize
 * must set the type before the window shows, since AfterShow and OnAddResource both branch on it.
 * Per-type use counts come from PlayerInfo or, for rounds, from trade info; limits and amounts
 * come from ConstantsConfig.
 */
using Velrezo;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class BuySourceUI : BaseUI, IInitializer<RewardType>
    {
        [AutoRef]
        private Button adRewardBtn;

        private BuyCarPresenter buyCarPrestr;
        [AutoRef]
        private Button closeBtn;
        private ConstantsConfig constants;
        [AutoRef]
        private Text dialogText;
        [AutoRef]
        private Button giveUpBtn;
        [AutoRef]
        private Button hideMask;
        [AutoRef]
        private Text lifeCount;
        private PlayerPresenter playerPresenter;

        /// <summary>
        /// Set by Initialize and read on every show and click; it keeps the enum's zero value if
        /// never set.
        /// </summary>
        private RewardType resourceType;

        [AutoRef]
        private Text roundCount;
        [AutoRef]
        private Text staminaCount;

        [AutoRef]
        private Text startCount;

        public void Initialize(RewardType type)
        {
            resourceType = type;
        }

        protected override void AfterInit()
        {
            base.AfterInit();

            closeBtn.onClick.AddListener(Close);
            giveUpBtn.onClick.AddListener(Close);
            hideMask.onClick.AddListener(Close);

            adRewardBtn.onClick.AddListener(OnAddResource);

            constants = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            // The amount labels are filled once from config, since they do not depend on the type;
            // AfterShow only chooses which one is visible.
            startCount.text = "+" + constants.AdStart;
            lifeCount.text = "+" + constants.AdLife;
            staminaCount.text = "+" + constants.AdStamina;
            roundCount.text = "+" + constants.AddRound;

            playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();

            startCount.SetActive(resourceType == RewardType.Start);
            lifeCount.SetActive(resourceType == RewardType.Life);
            staminaCount.SetActive(resourceType == RewardType.Stamina);
            roundCount.SetActive(resourceType == RewardType.Round);

            // With 2 of 3 uses spent the button reads "2/3" and stays clickable; at 3/3 it is
            // disabled.
            GetCountByType(resourceType, out var count, out var limit);
            adRewardBtn.transform.Find<Text>("Text").text = $"{count}/{limit}";
            adRewardBtn.interactable = count < limit;
        }

        public void OnAddResource()
        {
            GetCountByType(resourceType, out var count, out var limit);

            // The limit is checked again at click time; a type without a case in GetCountByType
            // gives 0/0 and so only closes the window.
            if (count >= limit)
            {
                Close();
                return;
            }

            // Captured by the success callbacks below, which run later. The grant methods write
            // any error text here, and it is shown whenever non-empty, whatever the grant
            // returned.
            var error = "";

            switch (resourceType)
            {
                case RewardType.Start:
                    Girl.AdsManager.Instance.LoadVideo(Advertise.AdsStart,
                        () =>
                        {
                            // On a successful grant the per-type use counter is incremented, the
                            // reward animation is started, and PlayerInfo is saved.
                            if (playerPresenter.TryAddStart(constants.AdStart, out error))
                            {
                                playerPresenter.PlayerInfo.Value.AdStartLimit++;

                                StartCoroutine(PlayGetRewardAnim(constants.AdStart));
                                playerPresenter.PlayerInfo.Save();                              
                            }
                            if (!string.IsNullOrEmpty(error)) { Game.UIManager.Show<WarnningPopupUI, string>(error); }
                        },
                        (adError) => { Game.UIManager.Show<WarnningPopupUI, string>(adError); });
                    break;
                case RewardType.Life:
                    Girl.AdsManager.Instance.LoadVideo(Advertise.AdsLife,
                        () =>
                        {
                            if (playerPresenter.TryAddLife(constants.AdLife, out error))
                            {
                                playerPresenter.PlayerInfo.Value.AdLifeLimit++;
                                StartCoroutine(PlayGetRewardAnim(constants.AdLife));
                                playerPresenter.PlayerInfo.Save();
                            }
                            if (!string.IsNullOrEmpty(error)) { Game.UIManager.Show<WarnningPopupUI, string>(error); }
                        },
                        (adError) => { Game.UIManager.Show<WarnningPopupUI, string>(adError); });
                    break;
                case RewardType.Stamina:
                    Girl.AdsManager.Instance.LoadVideo(Advertise.AdsStamina,
                        () =>
                        {
                            if (playerPresenter.TryAddStamina(constants.AdStamina, out error))
                            {
                                playerPresenter.PlayerInfo.Value.AdStaminaLimit++;
                                StartCoroutine(PlayGetRewardAnim(constants.AdStamina));
                                playerPresenter.PlayerInfo.Save();
                            }
                            if (!string.IsNullOrEmpty(error)) { Game.UIManager.Show<WarnningPopupUI, string>(error); }
                        },
                        (adError) => { Game.UIManager.Show<WarnningPopupUI, string>(adError); });
                    break;
                case RewardType.Round:
                    Girl.AdsManager.Instance.LoadVideo(Advertise.AdsStamina,
                        () =>
                        {
                            // Rounds are granted through BuyCarPresenter; the counter shown for
                            // this type is its TradeInfo.ADRoundCount.
                            buyCarPrestr.TryAddRound();
                        },
                        (adError) => { Game.UIManager.Show<WarnningPopupUI, string>(adError); });
                    break;
            }

            // The window closes as soon as the ad is requested; the grant happens later, in the
            // callback.
            Close();
        }

        private void GetCountByType(RewardType type, out int count, out int limit)
        {
            // The defaults keep both out parameters assigned for a type without a case.
            count = 0; limit = 0;
            switch (type)
            {
                case RewardType.Start:
                    // These PlayerInfo fields hold how many ad rewards have been taken, despite
                    // the Limit suffix; the caps they are compared against come from
                    // ConstantsConfig.
                    count = playerPresenter.PlayerInfo.Value.AdStartLimit;
                    limit = constants.AdStartLimit;
                    break;
                case RewardType.Life:
                    count = playerPresenter.PlayerInfo.Value.AdLifeLimit;
                    limit = constants.AdLifeLimit;
                    break;
                case RewardType.Stamina:
                    count = playerPresenter.PlayerInfo.Value.AdStaminaLimit;
                    limit = constants.AdStaminaLimit;
                    break;
                case RewardType.Round:
                    count = buyCarPrestr.TradeInfo.Value.ADRoundCount;
                    limit = constants.AddRoundLimit;
                    break;
            }
        }

        /// <summary>
        /// Shows the RewardAnim at the ad button's position with the granted amount, waits one
        /// second, then closes this window.
        /// </summary>
        private IEnumerator PlayGetRewardAnim(int count)
        {
            Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(resourceType, adRewardBtn.transform.position, count);
            yield return new WaitForSeconds(1f);
            Close();
        }
    }
}
