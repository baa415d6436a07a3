/*
 * Chooses the game's ending once play is over. SetContext exposes four inclusive stat-range checks
 * and a level-ending check to a script scope; each throws when its requirement is not met.
 * GameEnding runs every ending's conditions in that scope and keeps the highest-priority matches,
 * choosing one at random when several tie. It then records the role's stats for that ending, marks
 * the game passed and resets the bonus, player, task and level presenters before showing the
 * ending screen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Velrezo;

using static Girl.GameMath;
using static UnityEngine.Debug;


namespace Girl
{
    public class GameEndPresenter : PresenterBase
    {
        private IStorageItem<RoleInfo> RoleInfo;
        private IStorageItem<PlayerInfo> PlayerInfo;


        public IReadOnlyList<EndingConfData> EndingConfs { get; protected set; }

        public IScriptScope ScriptScope { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            SetContext();
            EndingConfs = Game.ConfigManager.Get<EndingConf>().List;
            RoleInfo = Game.StorageManager.GetOrCreate<RoleInfo>();
            PlayerInfo = Game.StorageManager.GetOrCreate<PlayerInfo>();
        }

        public void SetContext()
        {
            ScriptScope = Game.Interpreter.GetOrCreate(nameof(GameEndPresenter));
            // A check that fails throws, and the message carries the current stat value.
            // GameEnding catches the exception and treats that ending as not met.
            ScriptScope.SetValue(nameof(EQClamp), new System.Action<int, int>((min, max) =>
                {
                    if (!EQClamp(min, max))
                    {
                        throw new System.Exception($"{RoleInfo.Value.EQ}未满足条件情商的范围[{min},{max}]");
                    }
                }));
            ScriptScope.SetValue(nameof(IQClamp), new System.Action<int, int>((min, max) =>
            {
                if (!IQClamp(min, max))
                {
                    throw new System.Exception($"{RoleInfo.Value.IQ}未满足条件知识的范围[{min},{max}]");
                }
            }));
            ScriptScope.SetValue(nameof(CharmClamp), new System.Action<int, int>((min, max) =>
            {
                if (!CharmClamp(min, max))
                {
                    throw new System.Exception($"{RoleInfo.Value.Charm}未满足条件魅力的范围[{min},{max}]");
                }
            }));
            ScriptScope.SetValue(nameof(LoveClamp), new System.Action<int, int>((min, max) =>
            {
                if (!LoveClamp(min, max))
                {
                    throw new System.Exception($"{RoleInfo.Value.Love}未满足条件好感的范围[{min},{max}]");
                }
            }));
            ScriptScope.SetValue(nameof(PassLevelEnding), new System.Action<int, int>((levelIndex, endingIndex) =>
            {
                if (!PassLevelEnding(levelIndex, endingIndex))
                {
                    throw new System.Exception($"没有通关{levelIndex}结局{endingIndex}");
                }
            }));
        }

        /// <summary>
        /// Conditions are split on '&amp;', and each part is run on its own. An ending is added
        /// once, when every part passes.
        /// </summary>
        public void GameEnding()
        {
            //计算结局列表
            List<EndingConfData> results = new List<EndingConfData>();
            foreach (var item in EndingConfs)
            {
                // One failed part skips the ending and logs the message, and the loop moves on to
                // the next ending.
                try
                {
                    foreach (var exp in item.Conditions.Split('&'))
                        ScriptScope.Execute(exp);
                    Log($"满足结局{item.Name}");
                    results.Add(item);
                }
                catch (System.Exception e)
                {
                    Log(e.Message);
                }
            }
            //匹配结局
            var ends = new List<EndingConfData>();
            // Only the highest Priority among the matches is kept, a negative one too, and ties
            // are broken at random.
            int maxPriority = int.MinValue;
            // With matched priorities 2, 5, 5 and 3, the list is cleared at the first 5, the
            // second 5 is added next to it, and 2 and 3 are left out. Two endings remain, and one
            // of them is drawn at random.
            foreach (var item in results)
            {
                if (maxPriority > item.Priority) continue;
                if (maxPriority < item.Priority) ends.Clear();
                maxPriority = item.Priority;
                ends.Add(item);
            }
            Log($"有几个结局{ends.Count}");
            // If nothing matched, the method returns before any save data is written or reset.
            if (ends.Count < 1)
            {
                LogError("结局错误请检查数据");
                return;
            }
            int endingId;
            if (ends.Count == 1)
            {
                endingId = ends[0].Id;
            }
            else
            {
                endingId = ends.Random().Id;
            }

            // Stats are stored in the order EQ, Charm, Love, IQ. Each time this ending is reached
            // again, the earlier values are overwritten.
            if (!PlayerInfo.Value.EndingBook.ContainsKey(endingId))
            {
                PlayerInfo.Value.EndingBook[endingId] = new List<int> { 0, 0, 0, 0 };
            }
            PlayerInfo.Value.EndingBook[endingId][0] = RoleInfo.Value.EQ;
            PlayerInfo.Value.EndingBook[endingId][1] = RoleInfo.Value.Charm;
            PlayerInfo.Value.EndingBook[endingId][2] = RoleInfo.Value.Love;
            PlayerInfo.Value.EndingBook[endingId][3] = RoleInfo.Value.IQ;

            PlayerInfo.Value.isPassGame = true;
            // The ending record is saved before the resets below run.
            PlayerInfo.Save();

            Game.PresenterManager.Get<BonusPresenter>().ResetBounsData();
            Game.PresenterManager.Get<PlayerPresenter>().ResetPlayerData();
            Game.PresenterManager.Get<TaskPresenter>().ResetTaskData();
            Game.PresenterManager.Get<LevelPresenterBase>().ResetLevelData();

            Game.UIManager.Show<EndingUI, int>(endingId);
        }
        /// <summary>
        /// Both bounds are inclusive. With min 10 and max 20, EQ 20 passes and EQ 21 fails.
        /// </summary>
        public bool EQClamp(int min, int max)
        {
            return RoleInfo.Value.EQ >= min && RoleInfo.Value.EQ <= max;
        }
        public bool IQClamp(int min, int max)
        {
            return RoleInfo.Value.IQ >= min && RoleInfo.Value.IQ <= max;
        }
        public bool CharmClamp(int min, int max)
        {
            return RoleInfo.Value.Charm >= min && RoleInfo.Value.Charm <= max;
        }
        public bool LoveClamp(int min, int max)
        {
            return RoleInfo.Value.Love >= min && RoleInfo.Value.Love <= max;
        }
        /// <summary>
        /// Only scene 1001 is read, and levelIndex is a list index rather than a level Id. An
        /// index outside the list throws, which a script counts as not met.
        /// </summary>
        public bool PassLevelEnding(int levelIndex, int endingIndex)
        {
            return Game.StorageManager.GetOrCreate<LevelInfo>().Value.LevelDatas[1001][levelIndex].Ending[endingIndex];
        }
    }
}
