/*
 * Presents a list of selectable replies and carries out the one the player picks. RunAction clones
 * a hidden template button for each entry in Conversations. It shows an optional colored reward
 * label on the button and disables the button when the entry's Condition fails in Check. A click
 * hides the list and loads a ChatItem prefab through Addressables under the ScriptManager's scroll
 * content. It then moves the script with JumpTo and runs the chat item, which in turn calls
 * OnComplete. Check reads the player's current stats from PlayerPresenter at the moment each
 * button is built.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
namespace Girl
{
    public class ConversationItemController : MonoBehaviour, GameAction
    {
        /// <summary>
        /// One reply choice. It is serializable, so the entries can be filled in the Unity
        /// inspector.
        /// </summary>
        [Serializable]
        public struct ConversationItem
        {
            public string Dialog;           //对话
            public SpeakerType PushType;    //发话对象
            public Sprite SpeakerIcon;      //发话人头像
            /// <summary>
            /// Passed to ScriptManager.JumpTo when this choice is clicked.
            /// </summary>
            public int JumpTo;              //跳转索引
            public RewardType RewardType;   //奖励类型
            public string Reward;           //奖励
            /// <summary>
            /// Format read by Check: the first letter picks the stat (S, E, C, L or Q), all digits
            /// form the target, and the comparison characters form the operator, for example
            /// "E&gt;=30".
            /// </summary>
            public string Condition;        //条件
        }

        public ConversationItem[] Conversations;

        public Transform scriptManager;

        private Button item;

        private void Awake()
        {
            // The template stays inactive, and each entry gets an active clone of it.
            item = transform.Find("Item").GetComponent<Button>();
            item.gameObject.SetActive(false);
        }

        /// <summary>
        /// Looked up whenever an entry has a non-empty Reward. A RewardType with no entry here
        /// makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        Dictionary<RewardType, string> rewardColor = new Dictionary<RewardType, string>
        {
            { RewardType.Stamina,"#32A1CC"},
            { RewardType.EQ,"#A4E600"},
            { RewardType.Charm,"#A115E3"},
            { RewardType.Love,"#FF7100"},
            { RewardType.IQ,"#28A608"},
            { RewardType.Start,"#ECC606"},
            { RewardType.Life,"#EC0649"},
        };

        public void RunAction(Action OnComplete)
        {
            this.gameObject.SetActive(true);
            Debug.Log("执行 ConversationItemController");
            // Only logs an error. With zero entries the loop builds no buttons, so nothing here
            // calls OnComplete.
            if (Conversations.Length < 1) Debug.LogError("Item of Conversation must more than 1.");
            for (int i = 0; i < Conversations.Length; i++)
            {
                // Copies the loop counter so that each click handler captures its own index rather
                // than the shared variable's final value.
                int index = i;
                Button conversation = Instantiate(item, this.transform);
                conversation.gameObject.SetActive(true);
                conversation.transform.Find("Text").GetComponent<Text>().text = Conversations[i].Dialog;
                if (!string.IsNullOrEmpty(Conversations[i].Reward))
                {
                    Component rewardImg = conversation.transform.Find("RewardImg");
                    rewardImg.gameObject.SetActive(true);
                    Text rewardText = rewardImg.transform.Find("RewardText").GetComponent<Text>();
                    string colorStr = rewardColor[Conversations[i].RewardType];
                    rewardText.text = $"<color={colorStr}>{Conversations[i].Reward}</color>";
                }

                if (!string.IsNullOrEmpty(Conversations[i].Condition))
                {
                    // A failed condition leaves the button visible but not clickable.
                    if (!Check(Conversations[i].Condition)) conversation.interactable = false;
                }

                conversation.onClick.AddListener(() =>
                {
                    // Hides the choice list at the first click, so no second choice is posted
                    // while the chat line loads. The buttons are kept but not destroyed.
                    this.gameObject.SetActive(false);
                    // The final false parents the new instance without keeping its world position,
                    // so it takes the content's layout.
                    AsyncOperationHandle<GameObject> handle = Addressables.InstantiateAsync("Component/ChatItem.prefab",
                           scriptManager.GetComponent<ScriptManager>().scroll.content, false);
                    handle.Completed += (result) =>
                    {
                        ChatItemControler chatItem = result.Result.GetComponent<ChatItemControler>();
                        chatItem.parent = scriptManager.GetComponent<ScriptManager>().scroll.content;
                        //自动去除发言不规则元素A.   （全角/半角）
                        chatItem.dailog = System.Text.RegularExpressions.Regex.Replace(Conversations[index].Dialog, @"^([A-Z]\.)|([(（][^()（）]+[)）]$)", "");
                        chatItem.speaker = Conversations[index].PushType;
                        chatItem.speakerIcon = Conversations[index].SpeakerIcon;
                        // The script jumps before the chat item runs, so the jump has already
                        // happened when OnComplete fires.
                        scriptManager.GetComponent<ScriptManager>().JumpTo(Conversations[index].JumpTo);
                        chatItem.RunAction(OnComplete);
                    };
                });
            }
        }

        /// <summary>
        /// 检查玩家情商 魅力 是否满足条件
        /// 进入剧情支线
        /// 进入结局
        /// 需求：
        ///     1.读取情商、魅力
        ///     2.解析条件，返回真假
        /// </summary>
        /// <param name="condition"> 需求路线 </param>
        /// <returns></returns>
        public bool Check(string condition)
        {
            int statValue = 0;

            // Throws on an empty string. Callers here only pass non-empty ones. Any other leading
            // letter leaves the stat at 0.
            switch (condition[0])
            {
                case 'S':
                    statValue = Game.PresenterManager.Get<PlayerPresenter>().RoleInfo.Value.Stamina;
                    break;
                case 'E':
                    statValue = Game.PresenterManager.Get<PlayerPresenter>().RoleInfo.Value.EQ;
                    break;
                case 'C':
                    statValue = Game.PresenterManager.Get<PlayerPresenter>().RoleInfo.Value.Charm;
                    break;
                case 'L':
                    statValue = Game.PresenterManager.Get<PlayerPresenter>().RoleInfo.Value.Love;
                    break;
                case 'Q':
                    statValue = Game.PresenterManager.Get<PlayerPresenter>().RoleInfo.Value.IQ;
                    break;
                default:
                    break;
            }

            // Joins every digit in the string, so "E>=30" gives "30". A minus sign is dropped, and
            // a condition with no digits makes int.Parse throw below.
            string targetStr = System.Text.RegularExpressions.Regex.Replace(condition, @"[^0-9]+", "");     //  提取数字（值）
            // Keeps only the characters !, >, < and =, so "E>=30" gives ">=".
            string comparisonStr = System.Text.RegularExpressions.Regex.Replace(condition, @"[^!><=]+", "");//  比较符

            // Worked case: with "E>=30" and EQ at 25, the ">=" branch returns 25 >= 30, which is
            // false.
            switch (comparisonStr)
            {
                case ">":
                    return statValue > int.Parse(targetStr);
                case "<":
                    return statValue < int.Parse(targetStr);
                case "=":
                    return statValue == int.Parse(targetStr);
                case ">=":
                    return statValue >= int.Parse(targetStr);
                case "<=":
                    return statValue <= int.Parse(targetStr);
                case "!=":
                    return statValue != int.Parse(targetStr);
            }
            // An operator string not listed above, such as "==", makes the check fail.
            return false;
        }
    }

}
