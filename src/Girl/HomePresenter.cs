/*
 * Sets up the level presenter for scene 1001. It loads only that scene's level configs and matches
 * them to the saved level entries by list position. When a saved entry has the same Id but its
 * stored ConfData differs, its Ending list is trimmed or padded with false to the length of
 * Rewards, so an ending flag stays aligned with a reward of the same index. It then starts the
 * level red-dot listener.
 */
using System.Linq;
using static UnityEngine.Debug;

namespace Girl
{
    public class HomePresenter : LevelPresenterBase
    {
        public override int CurrSceneId { get; set; } = 1001;
        protected override string NotifyType { get; set; } = RedDotType.NotifyHomeNewLevel;

        public override void Initialize()
        {
            base.Initialize();
            levelsConf = (from l in Game.ConfigManager.Get<LevelsConf>()
                          where l.SceneId == CurrSceneId
                          select l).ToList();
            //检查关卡配置表是否和缓存一致
            for (int i = 0; i < levelsConf.Count; i++)
            {
                var conf = levelsConf[i];
                if (storageItem.Value.LevelDatas[CurrSceneId][i].Id == conf.Id)
                {
                    if (storageItem.Value.LevelDatas[CurrSceneId][i].ConfData != conf)
                    {
                        Log($"更新关卡数据{conf.Title}");
                        var ending = storageItem.Value.LevelDatas[CurrSceneId][i].Ending;
                        if (ending.Count > conf.Rewards.Length)
                        {
                            ending.RemoveRange(conf.Rewards.Length, ending.Count - conf.Rewards.Length);
                        }
                        else if (ending.Count < conf.Rewards.Length)
                        {
                            // n is captured before the loop, so Ending growing inside the loop
                            // does not change the bound. With 3 flags and 5 rewards, exactly two
                            // false values are added.
                            for (int j = 0, n = ending.Count; j < conf.Rewards.Length - n; j++)
                            {
                                ending.Add(false);
                            }
                        }
                        storageItem.Save();
                        storageItem.Value.LevelDatas[CurrSceneId][i].ConfData = conf;
                        storageItem.Save();

                    }
                }
            }

            ListenLevelRedDot();
        }
    }
}
