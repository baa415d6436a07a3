/*
 * Tracks one daily task at a time, kept in slot 0 of the saved list, and walks through the
 * configured tasks in order. Each config's Trigger key picks a game event, and a handler counting
 * that event is subscribed and recorded in taskTriggerCBs so it can be removed later. Claiming the
 * reward pays stars and moves to the next config, wrapping to the first and raising Circle. It
 * then rebuilds the triggers and subscribes the new task's event.
 */
using Velrezo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Girl
{
    public class TaskPresenter : PresenterBase
    {
        public IStorageItem<TaskInfo> TaskInfo { get; private set; }
        public IReadOnlyList<DailyTaskConfData> DailyTaskConfDatas = Game.ConfigManager.Get<DailyTaskConf>().List;

        private readonly Dictionary<string, Action<DailyTaskConfData>> taskTriggers = new Dictionary<string, Action<DailyTaskConfData>>();
        private readonly List<EventHandlerCache> taskTriggerCBs = new List<EventHandlerCache>();

        public override void Initialize()
        {
            base.Initialize();
            InitializeTriggers();
            TaskInfo = Game.StorageManager.GetOrCreate<TaskInfo>(null);
            if (TaskInfo.IsNullOrEmpty)
            {
                TaskInfo.Value = new TaskInfo();
                TaskInfo.Value.DailyTasksLst = new List<TaskDef>();
                TaskInfo.Save();
            }
            // Needs at least one config. The first one is used when nothing is saved, or when the
            // saved task id is no longer configured, in which case the saved list is also reset.
            var target = DailyTaskConfDatas[0];
            if (TaskInfo.Value.DailyTasksLst.Count > 0)
            {
                target = DailyTaskConfDatas.FirstOrDefault(i => i.Id == TaskInfo.Value.DailyTasksLst[0].Id);
                if(target == null)
                {
                    TaskInfo.Value.DailyTasksLst = new List<TaskDef>();
                    target = DailyTaskConfDatas[0];
                }
            }

            taskTriggers[target.Trigger].Invoke(target);
        }

        /// <summary>
        /// Add throws on a duplicate key, so this must only run on an empty dictionary, which is
        /// why ClearTriggers precedes each later call.
        /// </summary>
        private void InitializeTriggers()
        {
            taskTriggers.Add("GetStudyReward", (c) => OnDailyTaskTrigger(c, GameEventArgs<GetStudyReward>.EventId));
            taskTriggers.Add("PassAnyLevel", (c) => OnDailyTaskTrigger(c, GameEventArgs<PassLevelEventArgs>.EventId));
            taskTriggers.Add("GetResetReward", (c) => OnDailyTaskTrigger(c, GameEventArgs<GetResetReward>.EventId));
            taskTriggers.Add("UpgradeApprearance", (c) => OnDailyTaskTrigger(c, GameEventArgs<EquipUpgradeEventArgs>.EventId));
            taskTriggers.Add("GetHouseworkReward", (c) => OnDailyTaskTrigger(c, GameEventArgs<GetHouseworkReward>.EventId));
            taskTriggers.Add("GetBonusReward", (c) => OnDailyTaskTrigger(c, GameEventArgs<GetBonusEventArgs>.EventId));
            taskTriggers.Add("UpgradeFurniture", (c) => OnDailyTaskTrigger(c, GameEventArgs<FurnitureUpgradeEventArgs>.EventId));
        }
        /// <summary>
        /// Unsubscribes each recorded handler with the same delegate instance it was subscribed
        /// with, then empties the trigger map.
        /// </summary>
        private void ClearTriggers()
        {
            for (int i = taskTriggerCBs.Count - 1; i >= 0; i--)
            {
                Game.EventManager.Unsubscribe(taskTriggerCBs[i].EventId, taskTriggerCBs[i].Handler);
                taskTriggerCBs.RemoveAt(i);
            }
            taskTriggers.Clear();
        }

        /// <summary>
        /// Finds or creates the saved counter for this config, then subscribes a handler that
        /// counts each event; a counter already past the target subscribes nothing.
        /// </summary>
        private void OnDailyTaskTrigger(DailyTaskConfData confData, int eventId)
        {
            TaskDef task = TaskInfo.Value.DailyTasksLst.FirstOrDefault(c => c.Id == confData.Id);
            if (task == null)
            {
                task = new TaskDef { Id = confData.Id, Count = 0 };
                TaskInfo.Value.DailyTasksLst.Add(task);
            }
            if (task.Count > confData.Count)
            {
                return;
            }

            EventHandler<GameEventArgs> countHandler = (s, o) =>
            {
                // Counting stops at the target: with a target Count of 3, the third event brings
                // the counter to 3, publishes the finish event and saves, and a fourth event is
                // ignored.
                if (task.Count + 1 > confData.Count)
                {
                    return;
                }
                UnityEngine.Debug.Log("收到啦！" + eventId);
                task.Count++;

                if (task.Count >= confData.Count)
                {
                    Game.EventManager.Publish(this, ReferencePool.Take<FinishDailyTaskEventArgs>());
                }

                TaskInfo.Save();
            };

            taskTriggerCBs.Add(new EventHandlerCache(eventId, countHandler));
            Game.EventManager.Subscribe(eventId, countHandler);
        }

        /// <summary>
        /// Pays the current task once its counter reaches the target and advances to the next task.
        /// A wrong task id, an unfinished task or a failed star grant returns false with nothing
        /// advanced.
        /// </summary>
        public bool TryGetTaskReward(int taskId, bool isAd, out string error)
        {
            error = "";
            if (TaskInfo.Value.DailyTasksLst[0] == null || taskId != TaskInfo.Value.DailyTasksLst[0].Id)
            {
                error = "任务数据错误";
                return false;
            }

            var index = 0;
            for (; index < DailyTaskConfDatas.Count; index++)
            {
                if (DailyTaskConfDatas[index].Id == taskId)
                {
                    break;
                }
            }
            var confData = DailyTaskConfDatas[index];
            if (TaskInfo.Value.DailyTasksLst[0].Count < confData.Count)
            {
                error = "任务未完成";
                return false;
            }

            // E.g. three rewards in circle 2 give 3 + 10 = 13 stars, or 39 through an ad.
            int rewardStart = confData.Rewards.Count + TaskInfo.Value.Circle * 5;
            if (isAd)
            {
                rewardStart *= 3;
            }
            if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddStart(rewardStart, out error))
                return false;

            if (index + 1 < DailyTaskConfDatas.Count)
            {
                confData = DailyTaskConfDatas[index + 1];
            }
            else
            {
                confData = DailyTaskConfDatas[0];
                TaskInfo.Value.Circle++;
            }

            // The new TaskDef replaces slot 0 before the triggers are rebuilt. The old handler,
            // which holds the previous TaskDef, is unsubscribed, and the new counter starts from
            // 0.
            TaskInfo.Value.DailyTasksLst[0] = new TaskDef { Id = confData.Id, Count = 0 };
            TaskInfo.Save();
            ClearTriggers();
            InitializeTriggers();
            if (taskTriggers.ContainsKey(confData.Trigger))
            {
                taskTriggers[confData.Trigger].Invoke(confData);
            }

            Game.EventManager.Publish(GameEventArgs<FinishDailyTaskEventArgs>.EventId, ReferencePool.Take<FinishDailyTaskEventArgs>());

            return true;
        }

        /// <summary>
        /// Goes back to the first config in circle 0; the trigger call then creates its counter in
        /// the emptied list.
        /// </summary>
        public void ResetTaskData()
        {
            UnityEngine.Debug.Log("重置任务");
            TaskInfo.Value.Circle = 0;
            TaskInfo.Value.DailyTasksLst = new List<TaskDef>();
            TaskInfo.Save();
            ClearTriggers();
            InitializeTriggers();
            if (taskTriggers.ContainsKey(DailyTaskConfDatas[0].Trigger))
            {
                taskTriggers[DailyTaskConfDatas[0].Trigger].Invoke(DailyTaskConfDatas[0]);
            }

            Game.EventManager.Publish(GameEventArgs<FinishDailyTaskEventArgs>.EventId, ReferencePool.Take<FinishDailyTaskEventArgs>());
        }
    }

    /// <summary>
    /// Pairs an event id with its handler so ClearTriggers can unsubscribe exactly that delegate.
    /// </summary>
    class EventHandlerCache
    {
        public int EventId { get; set; }
        public EventHandler<GameEventArgs> Handler {get;set;}

        public EventHandlerCache(int eventId, EventHandler<GameEventArgs> handler)
        {
            EventId = eventId;
            Handler = handler;
        }
    }
}
