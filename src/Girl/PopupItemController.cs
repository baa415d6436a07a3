/*
 * Shows a popup with a line of dialog as a GameAction: RunAction activates it, waits for its
 * animation to stop and for OnClick, then hides it and calls the completion callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class PopupItemController : MonoBehaviour, GameAction
    {
        public string dialog;

        private Text content;

        private Animation anim;

        private bool click;
        void Awake()
        {
            content = transform.Find("Content").GetComponent<Text>();
            anim = GetComponent<Animation>();
        }

        void Start()
        {
            // Start runs only once, so later runs find the animation already stopped and wait only
            // for the click.
            anim.Play();
        }

        public void RunAction(System.Action OnComplete)
        {
            Debug.Log("执行 PopupItemController");
            click = false;
            // The object is activated before StartCoroutine because Unity cannot start a coroutine
            // on an inactive object.
            gameObject.SetActive(true);
            content.text = dialog;
            IEnumerator WaitForClickAndClose()
            {
                yield return new WaitUntil(() => !anim.isPlaying);
                // The click flag is reset by each RunAction, so every run waits for its own click.
                yield return new WaitUntil(() => click);
                gameObject.SetActive(false);
                OnComplete?.Invoke();
            }
            StartCoroutine(WaitForClickAndClose());
        }

        public void OnClick()
        {
            click = true;
        }

    }
}
