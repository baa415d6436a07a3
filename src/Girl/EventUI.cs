/*
 * Shows a story event looked up in config by the id passed to Initialize, with one button per
 * option. Clicking an option runs its result script through the buy-car presenter's script scope,
 * shows the option's description in a warning popup and closes the window. Option buttons are
 * reused across shows: missing ones are cloned from the template and surplus ones are hidden.
 */
using Velrezo;
using UnityEngine;
using UnityEngine.UI;

namespace Girl 
{
    public class EventUI : BaseUI, IInitializer<int>
    {
        [Velrezo.AutoRef]
        protected Text desc;
        [Velrezo.AutoRef]
        protected Text title;
        [Velrezo.AutoRef]
        protected Transform content;
        [Velrezo.AutoRef]
        protected Transform template;

        protected int eventId;
        protected BuyCarPresenter buyCarPrestr;
      
        public void Initialize(int eId)
        {
            eventId = eId;
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            buyCarPrestr = Game.PresenterManager.Get<BuyCarPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            var conf = Game.ConfigManager.GetData<EventsConfData>(eventId);
            // An unknown event id closes the window without touching the buttons.
            if (conf == null)
            {
                Close();
                return;
            }

            title.text = conf.Name;
            desc.text = conf.Description;
       
            int i = 0;
            for (; i < conf.Options.Length; i++)
            {
                if (i >= content.childCount)
                {
                    Instantiate(template, content);
                }

                // A per-iteration copy, because the lambda would otherwise capture the shared loop
                // counter.
                var idx = i;
                var btn = content.GetChild(i).GetComponent<Button>();
                btn.GetComponentInChildren<Text>().text = conf.Options[i].Name;
                // A reused button still carries the previous event's handler, which is cleared
                // before the new one is added.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() =>
                {
                    // Full-width commas in the result text are turned into ASCII commas before the
                    // script runs.
                    var str = conf.Options[idx].Result.Replace('，', ',');
                    buyCarPrestr.ScriptScope.Execute(str);

                    var optionDesc = conf.Options[idx].Desc;
                    Game.UIManager.Show<WarnningPopupUI, string>(optionDesc);
                    Close();
                });
                
                btn.SetActive(true);
            }

            for (; i < content.childCount; i++)
            {
                content.GetChild(i).SetActive(false);
            }
        }
    }
}
