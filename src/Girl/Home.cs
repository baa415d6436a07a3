/*
 * Level list for the home levels: it uses HomePresenter as the level source and adds a red dot to
 * each level's start button while the list is shown, keyed by NotifyHomeNewLevel plus the level's
 * config id.
 */
using Velrezo;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Girl
{
    public class Home : LevelBase
    {
        protected override void AfterInit()
        {
            base.AfterInit();
            levelPresenter = Game.PresenterManager.Get<HomePresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            // Runs after base.AfterShow has built the items, pairing item i with config i.
            for (int i = 0; i < itemsPool.Count; i++)
            {
                var config = levelPresenter.levelsConf[i];
                var node = itemsPool[i].Find("StartBtn");
                Game.RedDotSystem.AddRedDot(node, RedDotType.NotifyHomeNewLevel + config.Id.ToString());
            }
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();
            for (int i = 0; i < itemsPool.Count; i++)
            {
                var node = itemsPool[i].Find("StartBtn");
                Game.RedDotSystem.RemoveRedDot(node);
            }
        }
    }
}
