/*
 * Popup for the first daily task: Refresh shows its description, reward amount and whether its
 * target is reached. One button claims the reward directly; the other claims it after a rewarded
 * video and animates three times the amount. While open, the popup listens for
 * FinishDailyTaskEventArgs to redraw, and it closes itself when there is no first task.
 */
using System;
using System.Linq;
using Velrezo;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Girl
{
    public class MissionUI : BaseUI
    {
        [AutoRef] private Button closeBtn;
        [AutoRef] private Button getRewardBtn;
        [AutoRef] private Button adRewardBtn;
        [AutoRef] private Button hideMask;
        [AutoRef] private Text missionText;
        [AutoRef] private Text rewardCount;
        [AutoRef] private Image rewardIcon;
        [AutoRef] private Image finish;
        /// <summary>
        /// Fetched once in AfterInit; every method reads TaskInfo through it.
        /// </summary>
        private TaskPresenter taskPresenter;

        protected override void AfterInit()
        {
            base.AfterInit();
            closeBtn.onClick.AddListener(Close);
            getRewardBtn.onClick.AddListener(OnReward);
            adRewardBtn.onClick.AddListener(OnAdReward);
            hideMask.onClick.AddListener(Close);
            taskPresenter = Game.PresenterManager.Get<TaskPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            // Subscribed before Refresh, which may close the popup and so unsubscribe at once.
            Game.EventManager.Subscribe(FinishDailyTaskEventArgs.EventId, GetTaskRewardEventCB);
            Refresh();
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            Game.EventManager.Unsubscribe(FinishDailyTaskEventArgs.EventId, GetTaskRewardEventCB);
        }

        public void Refresh()
        {
            TaskDef task = taskPresenter.TaskInfo.Value.DailyTasksLst[0];
            // A null first task closes the popup at once, so the rest of Refresh only runs with a
            // task and its config entry.
            if (task == null)
            {
                Close();
                return;
            }

            DailyTaskConfData dailyTaskConfData = Game.ConfigManager.GetData<DailyTaskConfData>(task.Id);
            missionText.text = dailyTaskConfData.Description;
            // The number shown is the reward's amount (its C in the config), and the reward
            // animation later parses this same text.
            rewardCount.text = dailyTaskConfData.Rewards.Count.ToString();
            // The target is reached when the task's Count is at least the configured Count; the
            // Disable overlays are hidden then and shown otherwise, but the buttons still take
            // clicks and TryGetTaskReward decides whether a claim succeeds.
            if (task.Count >= dailyTaskConfData.Count)
            {
                finish.gameObject.SetActive(true);
                Utility.SetActive(getRewardBtn.transform.Find("Disable"), false);
                Utility.SetActive(adRewardBtn.transform.Find("Disable"), false);
            }
            else
            {
                finish.gameObject.SetActive(false);
                Utility.SetActive(getRewardBtn.transform.Find("Disable"), true);
                Utility.SetActive(adRewardBtn.transform.Find("Disable"), true);
            }
        }

        public void OnReward()
        {
            TaskDef task = taskPresenter.TaskInfo.Value.DailyTasksLst[0];
            if (task == null)
            {
                return;
            }

            // Passes false for the claim without an ad; on failure the presenter's error is shown
            // and no animation plays.
            if (!taskPresenter.TryGetTaskReward(task.Id, false, out string error))
            {
                Game.UIManager.Show<WarnningPopupUI, string>(error);
                return;
            }
            else
            {
                Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(RewardType.Start,
                    getRewardBtn.transform.position, int.Parse(rewardCount.text));
            }
        }

        public void OnAdReward()
        {
            TaskDef task = taskPresenter.TaskInfo.Value.DailyTasksLst[0];
            if (task == null)
            {
                return;
            }

            // The task is captured before the video loads; the success callback claims with true
            // and animates three times the shown amount, so 20 becomes 60, while the failure
            // callback only shows the error.
            AdsManager.Instance.LoadVideo(Advertise.AdsThripleReward, () =>
            {
                if (!taskPresenter.TryGetTaskReward(task.Id, true, out string error))
                {
                    Game.UIManager.Show<WarnningPopupUI, string>(error);
                    return;
                }

                Game.UIManager.Show<RewardAnim, RewardType, Vector3, int>(RewardType.Start,
                    adRewardBtn.transform.position, int.Parse(rewardCount.text) * 3);
            }, (string error) => { Game.UIManager.Show<WarnningPopupUI, string>(error); });
        }

        private void GetTaskRewardEventCB(object sender, GameEventArgs e)
        {
            Refresh();
        }
    }
}
