/*
 * Scene window that shows the guide UI when the stored player info flags it. Once its window
 * group, including PlayerDecoration, is shown, it tracks that window's load progress in
 * LoadComplete.
 */
using Velrezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class SceneManager : BaseUI
    {
        [AutoRef] UnityEngine.UI.Image sceneBackGround;

        public int LoadComplete { get; set; }

        protected override void AfterShow()
        {
            base.AfterShow();


            if (Game.StorageManager.GetOrCreate<PlayerInfo>().Value.isGuide)
            {
                Game.UIManager.Show<GuideUI>();
            }

            // Reset so that each show reports progress from zero until the coroutine copies in
            // fresh values.
            LoadComplete = 0;

        }

        protected override void ConfigureGroup(ICollection<BaseUI> groupWindows)
        {
            base.ConfigureGroup(groupWindows);

            groupWindows.Add(Game.UIManager.GetOrCreate<PlayerDecoration>());
        }

        protected override void AfterShowGroup()
        {
            base.AfterShowGroup();
            StartCoroutine(WaitLoadComplete());
        }

        IEnumerator WaitLoadComplete()
        {
            var ui = Game.UIManager.GetOrCreate<PlayerDecoration>();
            // Checked once per frame: it copies the decoration's progress (for example 40, then
            // 100) and stops when it reaches 100.
            yield return new WaitUntil(() =>
            {
                LoadComplete = ui.LoadComplete;
                return LoadComplete >= 100;
            });
            // Pins the value at 100 even if the decoration reported more.
            LoadComplete = 100;
        }
    }
}
