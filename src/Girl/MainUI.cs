/*
 * Drives the main game screen: AfterInit wires the buttons and caches presenters, and each show
 * fills the mission, reward-slot, bonus and remaining-day widgets. A one-second timer and game
 * events keep those widgets current. Everything AfterShow sets up (timer, red dots, four event
 * subscriptions) is torn down again in BeforeClose. The study and housework buttons hand their
 * work to BonusPresenter and then start reward animations. LoadComplete follows the PlayerRole
 * window's loading progress once the group is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velrezo;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Girl
{
    public class MainUI : BaseUI
    {
        [AutoRef] private Button homeBtn;
        [AutoRef] private Button endingBtn;
        [AutoRef] private Button studyBtn;
        [AutoRef] private Button houseworkBtn;
        [AutoRef] private Button buyCarBtn;
        [AutoRef] private Button bonusBtn;
        [AutoRef] private Button missionBtn;
        [AutoRef] private Text missionContent;
        [AutoRef] private Text missionStatus;
        [AutoRef] Transform setting;
        [AutoRef] Transform flear;
        [AutoRef] Transform bonusDisable;

        [AutoRef] Button SE_On;
        [AutoRef] Button Mu_On;
        [AutoRef] private Button nextDayBtn;


        private BonusPresenter bonusPresenter;
        private PlayerPresenter playerPresenter;
        BuyCarPresenter buyCarPresenter;
        /// <summary>
        /// Loading progress copied from PlayerRole; reset to 0 on each show and fixed at 100 once
        /// that window reports 100 or more.
        /// </summary>
        public int LoadComplete { get; set; } = 0;
        /// <summary>
        /// Handle to the repeating refresh timer, kept so it can be disposed on close or before a
        /// new one is started.
        /// </summary>
        private IDisposable countdownTimer;

        protected override void AfterInit()
        {
            base.AfterInit();
            homeBtn.onClick.AddListener(() => { Game.UIManager.Show<Home>(); });
            endingBtn.onClick.AddListener(() => { Game.UIManager.Show<EndingUI>(); });
            studyBtn.onClick.AddListener(OnStudy);
            houseworkBtn.onClick.AddListener(OnHousework);
            missionBtn.onClick.AddListener(() => { Game.UIManager.Show<MissionUI>(); });
            bonusBtn.onClick.AddListener(() => { Game.UIManager.Show<BonusUI>(); });
            buyCarBtn.onClick.AddListener(OnBuyCar);
            nextDayBtn.onClick.AddListener(() =>
            {
                // A failed day advance shows the presenter's error in a warning popup; on success
                // nothing more happens here, and the day label is redrawn by NextDayEventCB when a
                // PlayerGameDayEventArgs event arrives.
                if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddGameDay(out string error))
                {
                    Game.UIManager.Show<WarnningPopupUI, string>(error);
                    return;
                }
            });
            Utility.Find<Button>(setting, "SettingBtn").onClick.AddListener(() =>
            {
                Animation animation = setting.GetComponent<Animation>();
                // The BG child's visibility picks the direction: if the panel is showing,
                // SettingOff plays, otherwise SettingOn.
                if (setting.Find("BG").gameObject.activeInHierarchy)
                {
                    animation.Play("SettingOff");
                }
                else
                {
                    animation.Play("SettingOn");
                }
            });
            Utility.Find<Button>(setting, "SettingHide").onClick.AddListener(() =>
            {
                setting.GetComponent<Animation>().Play("SettingOff");
            });

            //声音
            SE_On.onClick.AddListener(() =>
            {
                Animation animation = setting.GetComponent<Animation>();
                // Clicks are ignored while the settings panel is animating, so a toggle cannot
                // land in the middle of an open or close.
                if (animation.isPlaying)
                {
                    return;
                }
                var SE_group = Game.AudioManager.GetGroup<SEGroup>();
                // Any volume above zero counts as on, so the click mutes the group to 0 and shows
                // the SE_Off overlay; at zero it restores base volume 1 and hides the overlay.
                if (SE_group.Volume > 0)
                {
                    SE_group.ChangeBaseVolume(0);
                    Utility.SetActive(Utility.Find<Image>(SE_On.transform, "SE_Off"), true);
                }
                else
                {
                    SE_group.ChangeBaseVolume(1);
                    Utility.SetActive(Utility.Find<Image>(SE_On.transform, "SE_Off"), false);
                }

            });


            Mu_On.onClick.AddListener(() =>
            {
                Animation animation = setting.GetComponent<Animation>();
                if (animation.isPlaying)
                {
                    return;
                }
                // Same toggle as the sound-effects button, applied to the music group and its
                // MU_Off overlay.
                var Bgm_group = Game.AudioManager.GetGroup<BGMGroup>();
                if (Bgm_group.Volume > 0)
                {
                    Bgm_group.ChangeBaseVolume(0);
                    Utility.SetActive(Utility.Find<Image>(Mu_On.transform, "MU_Off"), true);
                }
                else
                {
                    Utility.SetActive(Utility.Find<Image>(Mu_On.transform, "MU_Off"), false);
                    Bgm_group.ChangeBaseVolume(1);
                }


            });

            // Cached for the refresh methods and click handlers, which use these fields rather
            // than looking the presenters up again.
            playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
            bonusPresenter = Game.PresenterManager.Get<BonusPresenter>();
            buyCarPresenter = Game.PresenterManager.Get<BuyCarPresenter>();


        }

        /// <summary>
        /// Adds the closet, resource, player-status and role windows to this screen's group;
        /// WaitForRoleLoaded also reaches PlayerRole through GetOrCreate.
        /// </summary>
        protected override void ConfigureGroup(ICollection<BaseUI> groupWindows)
        {
            base.ConfigureGroup(groupWindows);

            groupWindows.Add(Game.UIManager.GetOrCreate<ClosetUI>());
            groupWindows.Add(Game.UIManager.GetOrCreate<ResourceUI>());
            groupWindows.Add(Game.UIManager.GetOrCreate<PlayerStatusUI>());
            groupWindows.Add(Game.UIManager.GetOrCreate<PlayerRole>());
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            // Resets progress so WaitForRoleLoaded, started after the group shows, counts up from
            // zero again.
            LoadComplete = 0;
            RefreshLevelUI();
            RefreshMissionUI();
            RefreshLeftPanel();
            RefreshBonus();
            // Days left out of 8: day 3 shows 5, while day 10 would give -2 and is clamped to 0.
            Utility.Find<Text>(nextDayBtn.transform, "RemainDay").text =
                Mathf.Clamp(8 - playerPresenter.GetGameDay(), 0, 8).ToString();
            // Disposing first leaves a single timer running even if AfterShow repeats without
            // BeforeClose; the timer redraws the reward slots every second so the cooldown fills
            // advance.
            countdownTimer?.Dispose();
            countdownTimer = RegisterTimer(0f, 1f, (_) => { RefreshLeftPanel(); });
            Debug.Log("music" + (Game.AudioManager.GetGroup<BGMGroup>().Volume <= 0f).ToString());
            // The icons are synced to the stored volumes here, because the toggle handlers only
            // change them on click.
            Utility.SetActive(Utility.Find<Image>(SE_On.transform, "SE_Off"),
                Game.AudioManager.GetGroup<SEGroup>().Volume <= 0f);
            Utility.SetActive(Utility.Find<Image>(Mu_On.transform, "MU_Off"),
                Game.AudioManager.GetGroup<BGMGroup>().Volume <= 0f);
            InitRedDot();
            // FinishDailyTaskEventArgs gets two callbacks below, and both redraw the mission
            // panel.
            Game.EventManager.Subscribe(GetBonusEventArgs.EventId, GetBonusEventCB);
            Game.EventManager.Subscribe(PlayerGameDayEventArgs.EventId, NextDayEventCB);
            Game.EventManager.Subscribe(FinishDailyTaskEventArgs.EventId, GetTaskRewardEventCB);
            Game.EventManager.Subscribe(FinishDailyTaskEventArgs.EventId, FinishDailyTaskEventCB);


            // Pauses whatever music is playing before starting this screen's track.
            Game.AudioManager.GetGroup<BGMGroup>().Pause();
            Game.AudioManager.GetGroup<BGMGroup>().Play("Resources/bgm_fever.mp3");
        }

        protected override void AfterShowGroup()
        {
            base.AfterShowGroup();
            StartCoroutine(WaitForRoleLoaded());
        }

        /// <summary>
        /// Polls once per frame until PlayerRole reports progress of 100 or more, copying its value
        /// into LoadComplete on every check, then fixes LoadComplete at 100.
        /// </summary>
        IEnumerator WaitForRoleLoaded()
        {
            var ui = Game.UIManager.GetOrCreate<PlayerRole>();

            yield return new WaitUntil(() =>
            {
                LoadComplete = ui.LoadComplete;
                return LoadComplete >= 100;
            });

            LoadComplete = 100;
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            countdownTimer?.Dispose();
            RemoveRedDot();
            Game.EventManager.Unsubscribe(GetBonusEventArgs.EventId, GetBonusEventCB);
            Game.EventManager.Unsubscribe(PlayerGameDayEventArgs.EventId, NextDayEventCB);
            Game.EventManager.Unsubscribe(FinishDailyTaskEventArgs.EventId, GetTaskRewardEventCB);
            Game.EventManager.Unsubscribe(FinishDailyTaskEventArgs.EventId, FinishDailyTaskEventCB);
        }

        private void RefreshLevelUI()
        {
        }

        private void RefreshMissionUI()
        {
            // Only the first daily task is shown; its Count is compared with the configured Count,
            // so 2 of 3 reads unfinished and 3 of 3 reads finished, with the red dot lit on the
            // mission button.
            TaskDef task = Game.PresenterManager.Get<TaskPresenter>().TaskInfo.Value.DailyTasksLst[0];
            DailyTaskConfData dailyTaskConfData = Game.ConfigManager.GetData<DailyTaskConfData>(task.Id);
            missionContent.text = dailyTaskConfData.Description;
            if (task.Count < dailyTaskConfData.Count)
            {
                missionStatus.text = "未完成";
            }
            else
            {
                missionStatus.text = "已完成";
            }

            Utility.SetActive(missionBtn.transform.Find("RedDot"), task.Count >= dailyTaskConfData.Count);
        }

        private void RefreshLeftPanel()
        {
            // A positive count shows the slot's icon and number; otherwise the Disable overlay is
            // shown with its radial fill set to amount.
            void ShowRewardSlot(Transform slot, int count, float amount)
            {
                Transform image = Utility.Find<Transform>(slot, "Image");
                Image disable = Utility.Find<Image>(slot, "Disable");
                Utility.SetActive(image, count > 0);
                Utility.SetActive(disable, count <= 0);
                disable.fillAmount = amount;
                Utility.Find<Text>(image, "Count").text = count.ToString();
            }

            ConstantsConfig constantsConfig = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            int result = bonusPresenter.GetStudyResult();
            // The fill is the minutes left until the stored study time divided by StudyInterval:
            // with an interval of 60 and 30 minutes left it is 0.5; a time already passed gives a
            // negative value, which Unity's Image clamps to 0.
            float cooldown = (float) (bonusPresenter.BonusInfo.Value.Study - DateTime.Now).TotalMinutes /
                       constantsConfig.StudyInterval;

            ShowRewardSlot(studyBtn.transform, result, cooldown);
            result = bonusPresenter.GetHouseworkResult();
            cooldown = (float) (bonusPresenter.BonusInfo.Value.Housework - DateTime.Now).TotalMinutes /
                 constantsConfig.HouseworkInterval;
            ShowRewardSlot(houseworkBtn.transform, result, cooldown);
        }

        private void RefreshBonus()
        {
            // flear and bonusDisable are opposites: one shows when a bonus is available, the other
            // when it is not.
            Utility.SetActive(flear, bonusPresenter.BonusInfo.Value.haveBonus);
            Utility.SetActive(bonusDisable, !bonusPresenter.BonusInfo.Value.haveBonus);
        }

        private void OnStudy()
        {
            // The count is read before TryToStudy runs, so the animation gets the value
            // GetStudyResult returned before that call; if the attempt fails, nothing is shown.
            int result = bonusPresenter.GetStudyResult();
            if (!bonusPresenter.TryToStudy())
            {
                return;
            }

            Utility.SetActive(studyBtn.transform.Find("StudyAnim"), true);
            Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(RewardType.Start, studyBtn.transform.position,
                result);
        }

        private void OnHousework()
        {
            // Same order as OnStudy: read the housework count, try the action, and animate only on
            // success.
            int result = bonusPresenter.GetHouseworkResult();
            if (!bonusPresenter.TryDoHousework())
            {
                return;
            }

            Utility.SetActive(houseworkBtn.transform.Find("HouseworkAnim"), true);
            Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(RewardType.Start,
                houseworkBtn.transform.position, result);
        }

        private void OnBuyCar()
        {
            // Starts a new game only when none is in progress; BuyCarUI opens either way.
            if (!buyCarPresenter.BuyCarInfo.Value.HaveGame)
            {
                buyCarPresenter.TryStartGame();
            }
            Game.UIManager.Show<BuyCarUI>();
        }
        #region 红点
        private void InitRedDot()
        {
            // Only the home and next-day buttons get red dots here; RemoveRedDot also clears the
            // study, housework and bonus buttons.
            Game.RedDotSystem.AddRedDot(homeBtn, RedDotType.NotifyHomeNewLevel);
            Game.RedDotSystem.AddRedDot(nextDayBtn, RedDotType.NotifyNextDay);
        }
        private void RemoveRedDot()
        {
            Game.RedDotSystem.RemoveRedDot(homeBtn);
            Game.RedDotSystem.RemoveRedDot(studyBtn);
            Game.RedDotSystem.RemoveRedDot(houseworkBtn);
            Game.RedDotSystem.RemoveRedDot(bonusBtn);
            Game.RedDotSystem.RemoveRedDot(nextDayBtn);
        }
        #endregion

        #region 事件回调

        private void FinishDailyTaskEventCB(object sender, GameEventArgs e)
        {
            RefreshMissionUI();
        }

        private void GetTaskRewardEventCB(object sender, GameEventArgs e)
        {
            RefreshMissionUI();
        }

        private void NextDayEventCB(object sender, GameEventArgs e)
        {
            // On a day change the bonus flag and the remaining-day label are redrawn, using the
            // same 0-to-8 clamp as AfterShow.
            RefreshLevelUI();
            RefreshBonus();
            Utility.Find<Text>(nextDayBtn.transform, "RemainDay").text =
                Mathf.Clamp(8 - playerPresenter.GetGameDay(), 0, 8).ToString();
        }

        private void GetBonusEventCB(object sender, GameEventArgs e)
        {
            RefreshBonus();
        }

        #endregion
    }
}
