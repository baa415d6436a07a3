/*
 * Runs an ending step of the script. RunAction shows the panel, asks ScriptManager to jump to the
 * chosen ending, and wires the close, success and fail buttons so that any one of them completes
 * the action. OnShowEnding hides the EndDialog child and shows the Score child.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace Girl
{
    public class EndingItemController : MonoBehaviour, GameAction
    {
        public int index;
        public int Ending;
        public ScriptManager scriptManager;
        public Text rewardText;
        public GridLayoutGroup grid;
        public Button successBtn;
        public Button failBtn;
        public Button closeBtn;

        public void RunAction(Action OnComplete)
        {
            this.gameObject.SetActive(true);
            // Ending and index are 1-based, so Ending 2 with index 1 passes (1, 0).
            scriptManager.JumpEnding(Ending - 1, index - 1);

            // The listeners of an earlier run go first, so one click completes only this run.
            closeBtn.onClick.RemoveAllListeners();
            successBtn.onClick.RemoveAllListeners();
            failBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() =>
            {
                OnComplete?.Invoke();
            });

            successBtn.onClick.AddListener(() =>
            {
                OnComplete?.Invoke();
            });
            failBtn.onClick.AddListener(() =>
            {
                OnComplete?.Invoke();
            });
        }

        public void OnShowEnding()
        {
            transform.Find("EndDialog").gameObject.SetActive(false);
            transform.Find("Score").gameObject.SetActive(true);
        }
    }
}
