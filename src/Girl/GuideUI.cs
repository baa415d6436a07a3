/*
 * Plays a fixed intro text, one line per click; after the last line it clears the guide flag in
 * the stored player info, saves it and closes.
 */
using Velrezo;
using UnityEngine;
using UnityEngine.UI;

namespace Girl
{
    public class GuideUI : BaseUI
    {
        [Velrezo.AutoRef] 
        private Text dialog;
        [Velrezo.AutoRef] 
        private Button nextClick;
        
        private string[] script = new string[]
        {
            "一觉醒来，竟然变成漂亮妹子！",
            "陌生的身体、陌生的环境，是要找回原来的自己？",
            "还是要适应现在的身体？",
            "突如其来的变化打破了原本平淡的生活。",
            "变成妹子<color=red>7天</color>后将会揭晓事件的真相……",
            "先完成<color=red>【剧情】</color>的考验，不被看出破绽吧！",
        };
        
        /// <summary>
        /// Position in script; it is only ever advanced, never reset, in this class.
        /// </summary>
        private int index;

        protected override void AfterInit()
        {
            base.AfterInit();
            
            nextClick.onClick.AddListener(OnNextScript);
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            
            dialog.text = script[index];
        }

        public void OnNextScript()
        {
            index++;
            // The index is advanced before the check, so with six lines the sixth click ends the
            // guide.
            if (index < script.Length)
            {
                dialog.text = script[index];
            }
            else
            {
                Game.StorageManager.GetOrCreate<PlayerInfo>().Value.isGuide = false;
                Game.StorageManager.GetOrCreate<PlayerInfo>().Save();
                Close();
            }
        }
    }
}
