/*
 * Keeps per-scene level progress in saved storage, seeded once from the level config grouped by
 * SceneId, and drives play of a level from launch to reward. Each saved LevelDef holds one Ending
 * flag per configured reward, and currLevelIdx holds, per scene, the Id of the furthest unlocked
 * level. TryGotoPlay checks that frontier, spends a life and instantiates the level's Addressables
 * prefab, wiring its ScriptManager callbacks back to OnNextStep and OnEnding. OnEnding records the
 * ending, pays rewards through PlayerPresenter and may move the frontier, which ListenLevelRedDot
 * then reads on each timer tick. CurrSceneId must be set before any of these run.
 */
namespace Girl
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Velrezo;
    using UniRx;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.UI;

    public class LevelPresenterBase : PresenterBase
    {
        /// <summary>
        /// Reads the saved list for CurrSceneId, so CurrSceneId must be a scene key seeded in
        /// Initialize.
        /// </summary>
        public IReadOnlyList<LevelDef> LevelDatas => storageItem.Value.LevelDatas[CurrSceneId];
        public IReadOnlyList<LevelsConfData> levelsConf;
        public IStorageItem<LevelInfo> storageItem;

        public virtual int CurrSceneId { get; set; }

        public virtual int CurrLevelId { get; set; }

        /// <summary>
        /// The stored value is a level Id, not a list position: Initialize seeds it with each
        /// scene's first Id and OnEnding moves it to the next level's Id.
        /// </summary>
        public virtual int MaxLevelId => storageItem.Value.currLevelIdx[CurrSceneId];

        /// <summary>
        /// Prefix for red-dot keys; ListenLevelRedDot uses it alone for the scene-wide dot and with
        /// each level Id appended for that level's dot.
        /// </summary>
        protected virtual string NotifyType { get; set; }
        /// <summary>
        /// Holds the subscription from ListenLevelRedDot so a repeated call or DisListenLevelRedDot
        /// can stop the earlier timer.
        /// </summary>
        protected IDisposable countdownTimer;

        public bool IsLoading { get; protected set; }

        public override void Initialize()
        {
            base.Initialize();
            storageItem = Game.StorageManager.GetOrCreate<LevelInfo>();
            // GroupBy keeps the source order within each group, so cData[key][0] is the first
            // level listed for that scene.
            var cData = Game.ConfigManager.Get<LevelsConf>().List.GroupBy(l => l.SceneId).ToDictionary(k => k.Key, v => v.ToList());
            // Seeding happens only when nothing is saved yet; saved progress is left as it is.
            if (storageItem.IsNullOrEmpty)
            {
                storageItem.Value = new LevelInfo();
                storageItem.Value.currLevelIdx = new();
                storageItem.Value.LevelDatas = new();
                foreach (var key in cData.Keys)
                {
                    storageItem.Value.currLevelIdx.Add(key, cData[key][0].Id);
                    storageItem.Value.LevelDatas.Add(key, new());
                    foreach (var conf in cData[key])
                    {
                        LevelDef def = new LevelDef()
                        {
                            Id = conf.Id,
                            Ending = new List<bool>(),
                            ConfData = conf,
                        };
                        // One Ending flag per reward entry, so an ending code indexes both Ending
                        // and ConfData.Rewards.
                        foreach (var r in conf.Rewards)
                        {
                            def.Ending.Add(false);
                        }

                        storageItem.Value.LevelDatas[key].Add(def);
                    }
                }

                storageItem.Save();
            }
        }

        public virtual void OnNextStep(int value)
        {
        }

        /// <summary>
        /// Returns null without any effect when the ending code is past the reward list or that
        /// ending was already reached, so each ending pays its rewards at most once per save.
        /// </summary>
        public virtual LevelsConfData OnEnding(int endingCode)
        {
            var idx = 0;
            // Linear search for the level whose Id equals CurrLevelId, which TryGotoPlay set when
            // the level was launched.
            for (; idx < LevelDatas.Count; idx++)
            {
                if (LevelDatas[idx].Id == CurrLevelId)
                    break;
            }

            if (endingCode >= LevelDatas[idx].Ending.Count)
                return null;
            if (LevelDatas[idx].Ending[endingCode])
                return null;
            LevelDatas[idx].Ending[endingCode] = true;
            var playerP = Game.PresenterManager.Get<PlayerPresenter>();
            // Each stat call gives its own error, and the first one that is not empty goes to the
            // popup.
            playerP.TryAddStart(LevelDatas[idx].ConfData.Rewards[endingCode].Num, out var startError);
            playerP.TryAddStamina(LevelDatas[idx].ConfData.Rewards[endingCode].Stamina, out var staminaError);
            playerP.TryAddEQ(LevelDatas[idx].ConfData.Rewards[endingCode].EQ, out var eqError);
            playerP.TryAddCharm(LevelDatas[idx].ConfData.Rewards[endingCode].Charm, out var charmError);
            playerP.TryAddLove(LevelDatas[idx].ConfData.Rewards[endingCode].Love, out var loveError);
            playerP.TryAddIQ(LevelDatas[idx].ConfData.Rewards[endingCode].IQ, out var iqError);
            var error = new[] { startError, staminaError, eqError, charmError, loveError, iqError }.FirstOrDefault(e => !string.IsNullOrEmpty(e));
            if (!string.IsNullOrEmpty(error))
                Game.UIManager.Show<WarnningPopupUI, string>(error);
            Debug.Log($"{idx} {LevelDatas[idx].ConfData.Id} {endingCode}  {LevelDatas[idx].ConfData.Rewards[endingCode].Num}");
            // Unlocks only from the frontier level, with a positive star reward, and when a next
            // level exists: with Ids 101, 102, 103 and the frontier at 101, an ending worth 3
            // stars moves it to 102, while replaying 101 afterwards leaves it there.
            if (storageItem.Value.currLevelIdx[CurrSceneId] == LevelDatas[idx].Id && LevelDatas[idx].ConfData.Rewards[endingCode].Num > 0 &&
                idx + 1 < LevelDatas.Count)
            {
                storageItem.Value.currLevelIdx[CurrSceneId] = LevelDatas[idx + 1].Id;
            }

            storageItem.Save();
            // Listeners are told after the save, so they read the updated endings and frontier.
            Game.EventManager.Publish(GameEventArgs<PassLevelEventArgs>.EventId, ReferencePool.Take<PassLevelEventArgs>());
            return LevelDatas[idx].ConfData;
        }

        /// <summary>
        /// Checks in order a load already running, a locked level, then a life to spend; any of
        /// these fails with the reason in error.
        /// </summary>
        public virtual bool TryGotoPlay(int levelId, Transform parent, out string error)
        {
            Debug.Log($"{levelId} {storageItem.Value.currLevelIdx[CurrSceneId]}");
            error = "";
            if (IsLoading)
            {
                error = "重复进行关卡";
                return false;
            }

            // Compares Ids by size, so a level counts as unlocked when its Id is at most the
            // frontier Id; a nonzero LevelTest preference skips this check.
            if (levelId > storageItem.Value.currLevelIdx[CurrSceneId] && PlayerPrefs.GetInt("LevelTest") == 0)
            {
                error = "没有可玩的关卡！";
                return false;
            }

            // The life is spent before loading starts; with LevelTest set a failed spend does not
            // stop the launch.
            if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddLife(-1, out error) && PlayerPrefs.GetInt("LevelTest") == 0)
                return false;
            var asset = levelsConf.FirstOrDefault(c => c.Id == levelId).LevelAsset;
            IEnumerator LoadLevel()
            {
                // IsLoading is set only once the coroutine first runs, and cleared once the load
                // has come back, so a failed instantiation does not refuse later calls.
                IsLoading = true;
                var handle = Addressables.InstantiateAsync(asset, parent, false, true);
                yield return handle;
                IsLoading = false;
                var scriptM = handle.Result.Find<ScriptManager>("ScriptManager");
                // Hooking the script's step and ending callbacks is what routes play results into
                // OnNextStep and OnEnding.
                scriptM.OnNextStepCB += OnNextStep;
                scriptM.OnEndingCB += OnEnding;
                handle.Result.SetActive(true);
                Game.AudioManager.GetGroup<BGMGroup>().Pause();
                Game.AudioManager.GetGroup<BGMGroup>().Play("Resources/title.mp3");
            }

            try
            {
                // Unity runs the coroutine at once up to its first yield, so the load has begun
                // before CurrLevelId is assigned and before this method returns true.
                StartCoroutine(LoadLevel());
                CurrLevelId = levelId;

                return true;
            }
            catch (System.Exception e)
            {
                error = e.Message;

                Debug.LogError(error);
                IsLoading = false;
                return false;
            }
        }

        /// <summary>
        /// On each tick recomputes every level's red dot and the scene-wide dot from saved endings
        /// and the player's game day.
        /// </summary>
        public virtual void ListenLevelRedDot()
        {
            var playerP = Game.PresenterManager.Get<PlayerPresenter>();
            countdownTimer?.Dispose();
            countdownTimer = RegisterTimer(0, 1, _ =>
            {
                var anyLevelNotify = false;
                foreach (var def in LevelDatas)
                {
                    // Levels past the frontier, or scheduled for a later game day, end the walk,
                    // so their own dots are not touched on this tick.
                    if (def.Id > storageItem.Value.currLevelIdx[CurrSceneId])
                        break;
                    if (def.ConfData.GameDay > playerP.GetGameDay())
                        break;
                    var levelNotify = true;
                    // A level stays flagged until some ending with a positive star reward is
                    // reached: flags [false, true] with Num [0, 2] clear it at index 1.
                    for (int i = 0; i < def.Ending.Count; i++)
                    {
                        if (def.ConfData.Rewards[i].Num > 0 && def.Ending[i])
                        {
                            levelNotify = false;
                            break;
                        }
                    }

                    anyLevelNotify |= levelNotify;
                    Game.RedDotSystem.HandleEvent(levelNotify, NotifyType + def.Id);
                }

                Game.RedDotSystem.HandleEvent(anyLevelNotify, NotifyType);
            });
        }

        public virtual void DisListenLevelRedDot()
        {
            countdownTimer?.Dispose();
        }

        /// <summary>
        /// Puts every scene back to its first level with no endings reached, clears the level red
        /// dots under NotifyHomeNewLevel keys, saves, and tells listeners as a level pass does.
        /// </summary>
        public void ResetLevelData()
        {
            Debug.Log("重置关卡");
            foreach (var key in storageItem.Value.LevelDatas.Keys)
            {
                storageItem.Value.currLevelIdx[key] = storageItem.Value.LevelDatas[key][0].Id;

                foreach (var def in storageItem.Value.LevelDatas[key])
                {
                    def.Ending = new List<bool>();
                    foreach (var r in def.ConfData.Rewards)
                    {
                        def.Ending.Add(false);
                    }
                    Game.RedDotSystem.HandleEvent(false, RedDotType.NotifyHomeNewLevel + def.Id);
                }
            }

            Game.RedDotSystem.HandleEvent(false, RedDotType.NotifyHomeNewLevel);
            storageItem.Save();
            Game.EventManager.Publish(GameEventArgs<PassLevelEventArgs>.EventId, ReferencePool.Take<PassLevelEventArgs>());
        }

        /// <summary>
        /// Builds one text export per configured level with a nonnegative GameDay by instantiating
        /// its prefab, walking the ScriptManager step list and destroying the instance afterwards.
        /// </summary>
        public IEnumerator LoadAllDialog()
        {
            Debug.Log("写入剧情");
            foreach (var conf in levelsConf)
            {
                if (conf.GameDay < 0)
                    continue;
                Debug.Log("写入剧本： " + conf.Title);
                var handle = Addressables.InstantiateAsync(conf.LevelAsset, default, false, true);
                yield return handle;
                var scriptM = handle.Result.Find<ScriptManager>("ScriptManager");
                string allLine = "";
                string oneLine = "";
                int step = 0;
                foreach (var item in scriptM.stepList)
                {
                    var it = item as Component;
                    {
                        step += 1;
                        var chatItem = it.GetComponent<ChatItemControler>();
                        var conversation = it.GetComponent<ConversationItemController>();
                        var ending = it.GetComponent<EndingItemController>();
                        var popup = it.GetComponent<PopupItemController>();
                        // Two-digit step number, so step 7 is written as 07.
                        var index = $"{step:D2}";
                        if (chatItem != null)
                        {
                            if (chatItem.speaker != SpeakerType.System)
                            {
                                oneLine = oneLine + index + " " + chatItem.speakerIcon.name + ":" + chatItem.dailog + "\n";
                            }
                            else
                            {
                                oneLine = oneLine + index + " 系统:" + chatItem.dailog + "\n";
                            }
                        }

                        if (conversation != null)
                        {
                            // Each option becomes its own line with the step number and its jump
                            // target.
                            conversation.Conversations.Foreach(i => oneLine += $"{index} {i.Dialog}:选项跳转{i.JumpTo}\n");
                        }

                        if (ending != null)
                        {
                            oneLine += $"{index} 结局{ending.Ending}:{ending.transform.Find("EndDialog").GetComponentInChildren<Text>(true).text}\n";
                        }

                        if (popup != null)
                        {
                            oneLine = oneLine + index + " " + popup.dialog + "\n";
                        }
                    }

                    allLine += oneLine;
                    Debug.Log(oneLine);
                    oneLine = "";
                }

                // The file is named after the level Id, so a later export of the same level
                // replaces it.
                AddTxtTextByFileStream(conf.Id.ToString(), allLine);
                GameObject.Destroy(handle.Result);
            }
        }

        public void AddTxtTextByFileStream(string name, string txtText)
        {
            // FileMode.Create makes the file or truncates an existing one; the JuQing folder under
            // Application.dataPath must already exist.
            FileStream fs = new FileStream(Application.dataPath + "/JuQing/" + name + ".txt", FileMode.Create);
            byte[] bytes = Encoding.UTF8.GetBytes(txtText);
            fs.Write(bytes, 0, bytes.Length);
            if (fs != null)
            {
                fs.Flush();
                fs.Close();
                fs.Dispose();
            }
        }
    }
}
