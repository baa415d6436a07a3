/*
 * Shows short floating reward tips, such as a stat name with a signed amount, by playing pooled
 * copies of a template Animation under a panel. Each Initialize call starts its own coroutine, so
 * several tips can play at once. The window closes itself once none of them is still playing.
 */
namespace Girl
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using Velrezo;
    using UnityEngine;
    using UnityEngine.UI;

    public class TipsPopupUI : BaseUI, IInitializer<RewardType, int>
    {
        [AutoRef] private Transform panel;
        [AutoRef] private Animation tips;

        private List<Animation> pool;

        protected override void AfterInit()
        {
            base.AfterInit();

            pool = new List<Animation>();
        }

        public void Initialize(RewardType reward, int amount)
        {
            StartCoroutine(PlayTip(reward, amount));
        }

        private IEnumerator PlayTip(RewardType reward, int amount)
        {
            // Waits until the window is visible, so a tip requested before the window shows still
            // plays.
            yield return new WaitUntil(() => IsVisible);
            // Reuses any finished copy and clones a new one only when all copies are busy. The
            // pool therefore grows to the largest number of tips ever playing together.
            var popup = pool.FirstOrDefault(i => !i.isPlaying);
            if (popup == null)
            {
                popup = Instantiate(tips, panel);
                pool.Add(popup);
            }

            string label = "";
            switch (reward)
            {
                case RewardType.Start:
                    label = "";
                    break;
                case RewardType.Life:
                    label = "";
                    break;
                case RewardType.EQ:
                    label = "情商";
                    break;
                case RewardType.Charm:
                    label = "魅力";
                    break;
                case RewardType.IQ:
                    label = "知识";
                    break;
                case RewardType.Love:
                    label = "好感";
                    break;
                case RewardType.Stamina:
                    label = "体力";
                    break;
            }

            // Positive amounts get a plus sign: 5 shows "+5", while -3 and 0 show as "-3" and "0".
            popup.transform.Find<Text>("Text").text = label + "" + (amount > 0 ? "+" + amount.ToString() : amount.ToString());
            // Only the Life and Start types show these icons, and both have an empty text label.
            popup.transform.Find<Image>("xin").SetActive(reward == RewardType.Life);
            popup.transform.Find<Image>("start").SetActive(reward == RewardType.Start);
            popup.SetActive(true);
            popup.Play();

            yield return new WaitUntil(() => !popup.isPlaying);
            // The last tip to finish hides every copy and closes the window.
            if (!pool.Any(i => i.isPlaying))
            {
                pool.ForEach(i => i.SetActive(false));
                this.Close();
            }
        }
    }
}
