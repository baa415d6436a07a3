/*
 * Displays one chat message inside a scrolling list. The caller first sets speaker, parent,
 * speakerIcon, whiteBox and dailog. RunAction then attaches the item to parent, sets the icon,
 * lays it out through FiexedSize, plays a message sound and calls OnComplete. FiexedSize chooses
 * one of three layouts by speaker: the prefab's default side, a mirrored left-hand layout for
 * Other, or a centered system line with no icon. Awake caches the child widgets by name, so it
 * must run before RunAction.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Velrezo;


namespace Girl
{
    public class ChatItemControler : MonoBehaviour, GameAction
    {
        /// <summary>
        /// Chooses the layout branch in FiexedSize; any value other than Other or System keeps the
        /// prefab's default positions.
        /// </summary>
        public SpeakerType speaker;

        /// <summary>
        /// Must be set before RunAction; when it is null, RunAction returns early and never invokes
        /// OnComplete.
        /// </summary>
        public Transform parent;
        public Sprite speakerIcon;        
        public Sprite whiteBox;
        public string dailog;

        private Text speakerName;
        private Text chatText;
        private Text systemText;
        private Image icon;
        private Image chatbox;

        /// <summary>
        /// Looks up children named Icon, ChatBox (with ChatText under it), SystemText and
        /// SpeakerName; if any of them is missing, the GetComponent call on the null result throws.
        /// </summary>
        private void Awake()
        {            
            icon = transform.Find("Icon").GetComponent<Image>();
            chatbox = transform.Find("ChatBox").GetComponent<Image>();
            chatText = chatbox.transform.Find("ChatText").GetComponent<Text>();
            systemText = transform.Find("SystemText").GetComponent<Text>();
            speakerName = transform.Find("SpeakerName").GetComponent<Text>();
        }

        private void Start()
        {
        }

        public void RunAction(Action OnComplete)
        {
            Debug.Log("执行 ChatItemControler");
            if (parent == null)
                return;

            this.gameObject.SetActive(true);

            transform.SetParent(parent);
            icon.sprite = speakerIcon;
            FiexedSize();

            Game.AudioManager.GetGroup<SEGroup>().Play("Resources/message.mp3");
            OnComplete?.Invoke();
        }

        /// <summary>
        /// 动态调整内容大小
        /// </summary>
        public void FiexedSize()
        {
            chatText.text = dailog;

            if (speaker != SpeakerType.System)
                speakerName.text = System.Text.RegularExpressions.Regex.Replace(speakerIcon.name, @"\.png$", "");

            // Anchors the icon, name and box to the top left and negates each x offset, which
            // moves them to the opposite side. A second call negates x again and restores the
            // original side, so run this only once per item.
            if (speaker == SpeakerType.Other)
            {
                Vector2 anchoredPos;

                anchoredPos = icon.GetComponent<RectTransform>().anchoredPosition;
                icon.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                icon.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(-anchoredPos.x, anchoredPos.y);

                anchoredPos = speakerName.GetComponent<RectTransform>().anchoredPosition;
                speakerName.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                speakerName.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                speakerName.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                speakerName.alignment = TextAnchor.MiddleLeft;
                speakerName.GetComponent<RectTransform>().anchoredPosition = new Vector2(-anchoredPos.x, anchoredPos.y);

                anchoredPos = chatbox.GetComponent<RectTransform>().anchoredPosition;
                chatbox.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                chatbox.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                chatbox.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                chatbox.GetComponent<RectTransform>().anchoredPosition = new Vector2(-anchoredPos.x, anchoredPos.y);
                chatbox.sprite = whiteBox;
            }
            else if (speaker == SpeakerType.System)
            {
                systemText.text = dailog;
                icon.gameObject.SetActive(false);
                chatbox.gameObject.SetActive(false);
                systemText.gameObject.SetActive(true);
                transform.GetComponent<RectTransform>().sizeDelta = new Vector2(systemText.GetComponent<RectTransform>().sizeDelta.x, 80);
                return;
            }

            RectOffset rectOffset = chatbox.GetComponent<HorizontalLayoutGroup>().padding;
            // At 477 or more preferred width, the text wraps at a fixed width. For example, a
            // preferred width of 1000 gives (int)(1000/477 + 1) = 3 lines, so the height is 3 × 28
            // = 84. The bubble is then 467 wide and 84 plus the top and bottom padding tall.
            if (chatText.preferredWidth >= 477)
            {
                var width = 477 - rectOffset.left - rectOffset.right;
                var height = ((int)(chatText.preferredWidth / 477 + 1)) * 28;
                chatText.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
                chatbox.GetComponent<RectTransform>().sizeDelta = new Vector2(467, height + rectOffset.top + rectOffset.bottom);
            }
            else
            {
                // Shorter text makes the bubble exactly as wide as the text plus left and right
                // padding, at a fixed height of 80.
                var width = chatText.preferredWidth + rectOffset.left + rectOffset.right;

                chatbox.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 80);
            }
        }
    }

}
