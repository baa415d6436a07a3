/*
 * Plays a reward burst: icons of one kind appear at a point, scatter a little, pause, then fly to
 * that kind's target, and the panel closes once neither kind has an icon in flight. Initialize
 * starts a coroutine that shows the panel if hidden and grows that kind's pool of cloned template
 * images until enough are idle. It then launches one DOTween sequence per icon, 0.05 s apart.
 * Pools persist across calls, so overlapping bursts reuse idle icons, and each completion callback
 * checks both pools before closing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Velrezo;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class RewardAnim : BaseUI,IInitializer<RewardType,Vector3,int>
    {
        [AutoRef] private Image start, life;
        [AutoRef] private Transform startTarget, lifeTarget;
        /// <summary>
        /// One pooled icon; use stays true from launch until its flight's OnComplete clears it,
        /// which is how later bursts tell busy icons from idle ones.
        /// </summary>
        private class animImg
        {
            public bool use;
            public Transform trans;
        }
        List<animImg> startPool, lifePool;

        /// <summary>
        /// Both pools are null until this runs, so PlayAnim relies on AfterInit having happened
        /// first.
        /// </summary>
        protected override void AfterInit()
        {
            base.AfterInit();
            startPool = new List<animImg>();
            lifePool = new List<animImg>();
        }
        
        public void Initialize(RewardType type, Vector3 from, int count)
        {
            StartCoroutine(PlayAnim(type, from, count));
        }

        IEnumerator PlayAnim(RewardType type, Vector3 from, int count)
        {
            if(!IsVisible)
                Show();
            Image template=null;
            // Caps a burst at 30 icons; a request of 50 plays 30, and a request of 0 launches
            // nothing.
            count=Mathf.Min(count, 30);
            int freeCount;
            int played = 0;
            switch (type)
            {
                case RewardType.Start:
                    template = start;
                    Transform target=startTarget;
                    var pool = startPool;
                    freeCount = pool.Count(f => !f.use);

                    // Tops the pool up by exactly the shortfall: with 30 requested and 12 idle, 18
                    // clones are added. New entries have use false, so they count as idle.
                    if (freeCount < count)
                    {
                        for (int i = 0; i < count-freeCount; i++)
                        {
                            var img = Instantiate(template, Transform);
                            pool.Add(new animImg{trans=img.transform});
                        }
                    }

                    // Walks the pool in order, claiming idle icons until played reaches count;
                    // icons still busy from an earlier burst are skipped.
                    for (int i = 0; i < pool.Count; i++)
                    {
                        if(played==count) break;
                        var inst=pool[i];
                        if (!inst.use)
                        {
                            played++;
                            inst.use = true;
                            inst.trans.position = from;
                            inst.trans.SetActive(true);
                            // Integer Random.Range excludes its upper bound, so each axis offset
                            // is -60 to 59.
                            Vector3 scatterPos = inst.trans.position+new Vector3(Random.Range(-60, 60), Random.Range(-60, 60), 0);
                            Sequence seq = DOTween.Sequence();
                            seq.Append(DOTween.To(() => inst.trans.position, v3 => inst.trans.position = v3, scatterPos, 0.6f));
                            // The icon rests 0.5 s between the 0.6 s scatter and the 1.5 s flight,
                            // so each one is busy for 2.6 s.
                            seq.AppendInterval(0.5f);
                            // target.position is read once, when this tween is built, so the icon
                            // flies to where the counter was at launch.
                            seq.Append(DOTween.To(() => inst.trans.position, v3 => inst.trans.position = v3, target.position, 1.5f).OnComplete(() =>
                            {
                                inst.use = false;
                                inst.trans.SetActive(false);
                                // Closing waits until both pools are idle, so a running burst of
                                // the other kind keeps the panel open.
                                if (!startPool.Any(k => k.use))
                                {
                                    if (!lifePool.Any(l=>l.use))
                                    {
                                        Close();
                                    }
                                }
                            }));
                            // Staggers launches; 30 icons start over about 1.45 s.
                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                    break;
                // Same steps as the Start branch, using the life template, lifeTarget and
                // lifePool.
                case RewardType.Life:
                    template = life;
                    target=lifeTarget;
                    pool = lifePool;
                    freeCount = pool.Count(f => !f.use);

                    if (freeCount < count)
                    {
                        for (int i = 0; i < count-freeCount; i++)
                        {
                            var img = Instantiate(template, Transform);
                            pool.Add(new animImg{trans=img.transform});
                        }
                    }

                    for (int i = 0; i < pool.Count; i++)
                    {
                        if(played==count) break;
                        var inst=pool[i];
                        if (!inst.use)
                        {
                            played++;
                            inst.use = true;
                            inst.trans.position = from;
                            inst.trans.SetActive(true);
                            Vector3 scatterPos = inst.trans.position+new Vector3(Random.Range(-60, 60), Random.Range(-60, 60), 0);
                            Sequence seq = DOTween.Sequence();
                            seq.Append(DOTween.To(() => inst.trans.position, v3 => inst.trans.position = v3, scatterPos, 0.6f));
                            seq.AppendInterval(0.5f);
                            seq.Append(DOTween.To(() => inst.trans.position, v3 => inst.trans.position = v3, target.position, 1.5f).OnComplete(() =>
                            {
                                inst.use = false;
                                inst.trans.SetActive(false);
                                if (!startPool.Any(k => k.use))
                                {
                                    if (!lifePool.Any(l=>l.use))
                                    {
                                        Close();
                                    }
                                }
                            }));
                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                    break;
                // Any other reward type ends the coroutine without animating, after the panel has
                // already been shown.
                default:
                    yield break;
            }
        }

     }
}
