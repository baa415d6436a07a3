using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    /// <summary>
    /// The script of a level: runs its steps (the GameAction components below it, in order) one
    /// after another, starting at step 0. A step's OnComplete runs the next step, or the one a
    /// choice or an ending jumped to; past the last step the level (this object's parent) is
    /// destroyed.
    /// </summary>
    public class ScriptManager : MonoBehaviour
    {
        public ScrollRect scroll;

        public Action<int> OnNextStepCB;
        public Func<int, LevelsConfData> OnEndingCB;

        private List<GameAction> steps;
        private int current;
        private int? jump;

        /// <summary>
        /// The GameAction components below this object in order, inactive ones too. Gathered once,
        /// before any chat line moves, so it can be read before the level is active.
        /// </summary>
        public List<GameAction> stepList => steps ??= new List<GameAction>(GetComponentsInChildren<GameAction>(true));

        private void Start()
        {
            RunStep(0);
        }

        /// <summary>
        /// The step to run (0-based) when the current one completes.
        /// </summary>
        public void JumpTo(int index)
        {
            jump = index;
        }

        /// <summary>
        /// Reports the ending (0-based); OnEndingCB grants its reward once and returns the level's
        /// config, or null when nothing was given. The running ending item shows the reward and
        /// success (stars given) or fail; the script goes on at step index.
        /// </summary>
        public void JumpEnding(int ending, int index)
        {
            jump = index;
            var conf = OnEndingCB?.Invoke(ending);
            var item = stepList[current] as EndingItemController;
            if (item == null)
                return;
            var reward = conf?.Rewards[ending];
            var text = "";
            if (reward != null)
            {
                string Part(string name, int value) => value != 0 ? $"{name}{value:+0;-0} " : "";
                text = (Part("星星", reward.Num) + Part("体力", reward.Stamina) + Part("情商", reward.EQ) +
                        Part("魅力", reward.Charm) + Part("好感", reward.Love) + Part("知识", reward.IQ)).TrimEnd();
            }

            item.rewardText.text = text;
            item.successBtn.gameObject.SetActive(reward != null && reward.Num > 0);
            item.failBtn.gameObject.SetActive(reward == null || reward.Num <= 0);
        }

        private void RunStep(int index)
        {
            if (index < 0 || index >= stepList.Count)
            {
                Destroy(transform.parent.gameObject);
                return;
            }

            current = index;
            jump = null;
            stepList[index].RunAction(() => OnStepComplete(index));
        }

        private void OnStepComplete(int index)
        {
            // A step completes once; a later call from the same run (another button) is ignored.
            if (index != current)
                return;
            current = -1;
            var next = jump ?? index + 1;
            OnNextStepCB?.Invoke(next);
            RunStep(next);
        }
    }
}
