/*
 * Shows a completion dialog: Initialize puts the given description into the dialog text, and a
 * click on the close mask closes the window.
 */
using Velrezo;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class BuyCarCompleteUI : BaseUI, IInitializer<string>
    {
        [AutoRef]
        protected Text dialog;
        [AutoRef]
        protected Button closeMask;

        public void Initialize(string desc)
        {
            dialog.text = desc;
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            closeMask.onClick.AddListener(Close);
        }
    }
}
