/*
 * Base level-select list: builds one item per level config from a template, shows each level's
 * ending progress, reward and pass state, and unlocks levels in sequence. Subclasses supply
 * levelPresenter in their own AfterInit. Items are built on the first show and refreshed on later
 * shows and on every pass-level event, which is subscribed only while the window is shown. A
 * non-zero LevelTest player preference makes every start button usable.
 */
using System.Collections.Generic;
using System.Linq;
using Velrezo;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class LevelBase : BaseUI
    {
        [Velrezo.AutoRef]
        protected Button closeBtn;
        [Velrezo.AutoRef]
        protected ScrollRect levelScrollView;
        [Velrezo.AutoRef]
        protected Transform content;
        [Velrezo.AutoRef]
        protected Transform levelItem;

        /// <summary>
        /// Item i matches levelsConf[i].
        /// </summary>
        protected List<Transform> itemsPool;
        protected PlayerPresenter playerPresenter;
        protected LevelPresenterBase levelPresenter;

        protected override void AfterInit()
        {
            base.AfterInit();
            itemsPool = new List<Transform>();
            closeBtn.onClick.AddListener(Close);
            playerPresenter = Game.PresenterManager.Get<PlayerPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            CreateItem();
            Game.EventManager.Subscribe(GameEventArgs<PassLevelEventArgs>.EventId, PassLevelEventCB);
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            Game.EventManager.Unsubscribe(GameEventArgs<PassLevelEventArgs>.EventId, PassLevelEventCB);
        }

        protected virtual void CreateItem()
        {
            // The first level is always playable.
            var unlocked = true;
            if (itemsPool.Count >= levelPresenter.levelsConf.Count)
            {
                RefreshItem();
                return;
            }

            for (int i = 0; i < levelPresenter.levelsConf.Count; i++)
            {
                var conf = levelPresenter.levelsConf[i];
                // Level data is assumed to share the config order; when the ids differ, it is
                // looked up by id instead.
                var data = levelPresenter.LevelDatas[i];
                if (levelPresenter.LevelDatas[i].Id != conf.Id)
                {
                    data = levelPresenter.LevelDatas.FirstOrDefault(levelData => levelData.Id == conf.Id);
                }
                var item = Instantiate(levelItem, content);

                item.SetActive(true);
                item.Find<Text>("LevelTitle").text = conf.Title;
                item.Find<Text>("LevelNum").text = $"第{i + 1}关";
                // Ending is a list of flags, one per ending, shown as reached over total, such as
                // 2/3.
                item.Find<Text>("EndingCount").text = $"{data.Ending.Count(b => b)}/{data.Ending.Count}";
                item.Find<Text>("RewardCount").text = conf.Rewards.Select(c => c.Num).Max().ToString();
                // The pass mark shows when no ending flag is false, which includes an empty list.
                item.Find<Image>("Pass").SetActive(!data.Ending.Any(b => !b));
                // The mask covers levels whose GameDay is below 1.
                item.Find<Transform>("Mask").SetActive(conf.GameDay < 1);

                var levelId = conf.Id;
                if (unlocked || PlayerPrefs.GetInt("LevelTest") != 0)
                {
                    item.Find<Button>("StartBtn").onClick.AddListener(() => { StartLevel(levelId); });
                }
                else
                {
                    item.Find<Button>("StartBtn").interactable = false;
                }

                // Decides whether the next level is unlocked: it is when this level's id is below
                // MaxLevelId. With MaxLevelId 3 and ids 1 to 4, levels 1, 2 and 3 open and level 4
                // stays locked.
                unlocked = data.Id < levelPresenter.MaxLevelId;
                itemsPool.Add(item);
            }
        }

        protected virtual void RefreshItem()
        {
            var unlocked = true;
            for (int i = 0; i < itemsPool.Count; i++)
            {
                var item = itemsPool[i];
                var conf = levelPresenter.levelsConf[i]; 
                var data = levelPresenter.LevelDatas[i];
                if (levelPresenter.LevelDatas[i].Id != conf.Id)
                {
                    data = levelPresenter.LevelDatas.FirstOrDefault(levelData => levelData.Id == conf.Id);
                }
                
                item.Find<Text>("EndingCount").text = $"{data.Ending.Count(b => b)}/{data.Ending.Count}";
                item.Find<Image>("Pass").SetActive(!data.Ending.Any(b => !b));
                item.Find<Transform>("Mask").SetActive(conf.GameDay < 1);

                var levelId = conf.Id;
                
                var btn = item.Find<Button>("StartBtn");
                // Only a button that was disabled gets a new listener, so an already open level
                // does not gain a second handler on each refresh.
                if (unlocked && !btn.interactable)
                {
                    btn.interactable = true;
                    btn.onClick.AddListener(() => { StartLevel(levelId); });
                }
                
                if(!unlocked)
                {
                    btn.interactable = false;
                    btn.onClick.RemoveAllListeners(); 
                }
                
                // LevelTest resets the button to exactly one start listener, whatever the lock
                // state.
                if (PlayerPrefs.GetInt("LevelTest") != 0)
                {
                    btn.interactable = true;
                    btn.onClick.RemoveAllListeners(); 
                    btn.onClick.AddListener(() => { StartLevel(levelId); });
                }

                unlocked = data.Id< levelPresenter.MaxLevelId;
            }
        }

        protected virtual void StartLevel(int levelId)
        {
            // Passes this window's Transform to the presenter; on failure, the returned error text
            // is shown in a warning popup.
            if (!levelPresenter.TryGotoPlay(levelId, Transform, out string error)) 
            {
                Game.UIManager.Show<WarnningPopupUI, string>(error);
                return;
            }
        }

        protected virtual void PassLevelEventCB(object sender, GameEventArgs e)
        {
            RefreshItem();
        }
    }

}
