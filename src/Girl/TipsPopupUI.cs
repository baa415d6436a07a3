namespace Girl
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using Velrezo;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Reward pop-up that reuses pooled animations so several rewards can play at once, closing the
    /// window when all have finished.
    /// </summary>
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

        public void Initialize(RewardType reward, int content)
        {
            StartCoroutine(Animation(reward, content));
        }

        private IEnumerator Animation(RewardType reward, int content)
        {
            // Waits until shown, since Initialize may be called before the window is visible.
            yield return new WaitUntil(() => IsVisible);
            // Only a finished animation is reused; otherwise a new copy joins the pool, so the
            // pool grows to the peak number playing together.
            var tmp = pool.FirstOrDefault(i => !i.isPlaying);
            if (tmp == null)
            {
                tmp = Instantiate(tips, panel);
                pool.Add(tmp);
            }

            string str = "";
            switch (reward)
            {
                case RewardType.Start:
                    str = "";
                    break;
                case RewardType.Life:
                    str = "";
                    break;
                case RewardType.EQ:
                    str = "情商";
                    break;
                case RewardType.Charm:
                    str = "魅力";
                    break;
                case RewardType.IQ:
                    str = "知识";
                    break;
                case RewardType.Love:
                    str = "好感";
                    break;
                case RewardType.Stamina:
                    str = "体力";
                    break;
            }

            // Positive amounts get an explicit "+", negative ones keep their own sign.
            tmp.transform.Find<Text>("Text").text = str + "" + (content > 0 ? "+" + content.ToString() : content.ToString());
            // Life and Start use icons instead of a text label.
            tmp.transform.Find<Image>("xin").SetActive(reward == RewardType.Life);
            tmp.transform.Find<Image>("start").SetActive(reward == RewardType.Start);
            tmp.SetActive(true);
            tmp.Play();

            yield return new WaitUntil(() => !tmp.isPlaying);
            // Only the last pop-up to finish hides the pool and closes the window.
            if (!pool.Any(i => i.isPlaying))
            {
                pool.ForEach(i => i.SetActive(false));
                this.Close();
            }
        }
    }
}
