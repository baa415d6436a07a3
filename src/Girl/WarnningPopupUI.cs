/*
 * Pops up warning text using pooled Animation copies of a template and closes once no copy is
 * playing. A message is dropped when five copies are already playing, or when the same text has
 * been shown since the window last emptied.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velrezo;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class WarnningPopupUI : BaseUI, IInitializer<string>
    {
        [AutoRef] private Transform panel;
        [AutoRef] private Animation tips;

        private List<string> tipsCache;
        private List<Animation> pool;

        protected override void AfterInit()
        {
            base.AfterInit();

            pool = new List<Animation>();
            tipsCache = new List<string>();
        }

        public void Initialize(string content)
        {
            StartCoroutine(PlayTip(content));
        }

        private IEnumerator PlayTip(string content)
        {
            yield return new WaitUntil(() => IsVisible);
            // The pool grows only when no copy is free, so with five playing any new message is
            // discarded rather than queued.
            if (pool.Count(i => i.isPlaying) == 5)
            {
                yield break;
            }

            // Repeated text is blocked until tipsCache is cleared, which happens only when every
            // popup has stopped. Each distinct text therefore shows at most once per burst.
            if (tipsCache.FindAll(i => i == content).Count > 0)
            {
                yield break;
            }

            var popup = pool.FirstOrDefault(i => !i.isPlaying);
            if (popup == null)
            {
                popup = Instantiate(tips, panel);
                pool.Add(popup);
            }

            popup.transform.Find<Text>("Text").text = content;
            tipsCache.Add(content);
            popup.SetActive(true);
            popup.Play();

            yield return new WaitUntil(() => !popup.isPlaying);
            if (!pool.Any(i => i.isPlaying))
            {
                pool.ForEach(i => i.SetActive(false));
                // Emptying the cache here lets the same warnings appear again the next time the
                // window opens.
                tipsCache.Clear();
                this.Close();
            }
        }
    }
}
