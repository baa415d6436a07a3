/*
 * Four-page tutorial overlay. Clicking a page plays a click sound, hides that page and shows the
 * next; clicking the last page or the close control closes the overlay. Each show starts again at
 * the first page and marks the tutorial finished on CarPresenter straight away, so it counts as
 * done even if closed early.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Velrezo;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace Girl
{
    public class TutorialUI : BaseUI
    {
        [AutoRef]protected Transform close;
        [AutoRef]protected Transform bg1;

        [AutoRef] protected Transform step_0;
        [AutoRef] protected Transform step_1;
        [AutoRef] protected Transform step_2;
        [AutoRef] protected Transform step_3;

        protected CarPresenter carPrestr;

        protected override void AfterInit()
        {
            base.AfterInit();

            BaseUI.RegisterEventClick(close, (e) =>
            {
                Game.AudioManager.GetGroup<SEGroup>().Play("Resources/effect_click.mp3");
                Close();
            });
            // Each page's click handler is bound to a fixed pair of pages, so the pages always
            // advance in the order 0, 1, 2, 3.
            BaseUI.RegisterEventClick(step_0, (e) =>OnNextStep(step_0, step_1));
            BaseUI.RegisterEventClick(step_1, e => OnNextStep(step_1, step_2));
            BaseUI.RegisterEventClick(step_2, e => OnNextStep(step_2, step_3));
            BaseUI.RegisterEventClick(step_3, (e) =>
            {
                Game.AudioManager.GetGroup<SEGroup>().Play("Resources/effect_click.mp3");
                Close();
            });

            carPrestr = Game.PresenterManager.Get<CarPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();

            // Pages are reset on every show, because the previous close hid them all.
            step_0.SetActive(true);

            step_1.SetActive(false);
            step_2.SetActive(false);
            step_3.SetActive(false);

            carPrestr.FinishTutorial();
        }

        protected override void BeforeClose()
        {
            base.BeforeClose();

            // Hiding all four pages here leaves nothing visible until AfterShow turns the first
            // page on again.
            this.step_0.SetActive(false);
            this.step_1.SetActive(false);
            this.step_2.SetActive(false);
            this.step_3.SetActive(false);
        }

        protected void OnNextStep(Transform prev, Transform next)
        {
            Game.AudioManager.GetGroup<SEGroup>().Play("Resources/effect_click.mp3");
            // Hiding the current page before showing the next keeps exactly one page visible at
            // any time.
            prev.SetActive(false);
            next.SetActive(true);
        }
    }
}
