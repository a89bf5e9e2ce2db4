/*
 * Runs the in-game chat popup, which has two panels: a presets panel of animated emoji and
 * localized text rows, and a history panel of past messages. Show restores the last selected
 * panel, or the presets panel the first time. Each panel change releases the previous rows to
 * UnityPooler and rebuilds them from the inspector emoji table, GameConfig's text preset keys or
 * ChatHistoryDataList. Clicks and sends close the popup and pass a string to the caller's
 * callback: the typed text, an emoji key or a preset config key. Hide plays the blocker and panel
 * tweens backwards and deactivates each object when its tween rewinds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using GaltaRio.ToolBox.Common.Core;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Common.UIElements;
using GaltaRio.ToolBox.Common.Resource;
using GaltaRio.ToolBox.Common.Extensions;
using DG.Tweening;
using Spine.Unity;

namespace GaltaRio.LudoParty.UI
{
    public class InGameChat : UIBase 
    {
        #region ChatWindow Enum
        /// <summary>
        /// The numeric values matter, because a toggle passes an int that is cast straight to this
        /// enum: 0 is PRESETS, 1 is HISTORY and 2 is NONE.
        /// </summary>
        public enum ChatWindow
        {
            PRESETS,
            HISTORY,
            NONE
        }
        #endregion // ChatWindow Enum

        #region NestedClasses
        /// <summary>
        /// One inspector-assigned animated emoji. Key is the string sent as the chat message and
        /// looked up again when history is shown, and Value is the Spine asset that plays for it.
        /// </summary>
        [System.Serializable]
        public struct animatedEmojis
        {
            public string Key;
            public SkeletonDataAsset Value;
        }
        #endregion

        #region SerilizedFields
        [SerializeField]
        private GameObject m_PresetsPanel;
        [SerializeField]
        private GameObject m_HistoryPanel;
        [SerializeField]
        private Toggle m_PresetsToggle;
        [SerializeField]
        private Toggle m_HistoryToggle;
        [SerializeField]
        private GameObject m_HistoryItemPrefab;
        [SerializeField]
        private GameObject m_HistoryItemPrefabParent;
        [SerializeField]
        private GameObject m_EmoticonPresetPrefab;
        [SerializeField]
        private GameObject m_EmoticonPresetPrefabParent;
        [SerializeField]
        private GameObject m_TextPresetPrefab;
        [SerializeField]
        private GameObject m_TextPresetPrefabParent;
        [SerializeField]
        private GameObject m_LoadingIndicator;
        [SerializeField]
        private Button m_SendButton;
        [SerializeField]
        private animatedEmojis[] m_AnimatedEmoji;
        [SerializeField]
        private  TMP_InputField m_CustomChatInputField;

        [SerializeField]
        private GameObject m_BlockerImage;
        [SerializeField]
        private DOTweenAnimation m_BlockerFadeTween;
        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionScaleTween;
        #endregion // SerilizedFields

        #region PrivateFields
        /// <summary>
        /// Starts as NONE, so the first Show opens the presets panel. After that it holds the last
        /// panel picked, and Show reopens that panel.
        /// </summary>
        private ChatWindow m_CurrentChatWindow = ChatWindow.NONE;
        /// <summary>
        /// Pooled row components this popup holds. Each rebuild releases every row in these lists
        /// back to the pool before it fills them again.
        /// </summary>
        private List<EmoticonChatPreset> m_EmoticonPresets = new List<EmoticonChatPreset>();
        private List<TextChatPreset> m_TextChatPresets = new List<TextChatPreset>();
        /// <summary>
        /// History is kept as data only. The rows in m_ChatHistoryItems are rebuilt from it each
        /// time the history panel opens.
        /// </summary>
        private List<ChatHistoryItemData> m_ChatHistoryDataList = new List<ChatHistoryItemData>();
        private List<ChatHistoryItem> m_ChatHistoryItems = new List<ChatHistoryItem>();
        #endregion // PrivateFields

        #region PublicMethods

        /// <summary>
        /// Scans m_AnimatedEmoji in order and returns the first entry whose key compares equal, so
        /// a duplicated key always resolves to the earlier entry. It returns null when nothing
        /// matches, and callers take that to mean the message is not an animated emoji.
        /// </summary>
        public Spine.Unity.SkeletonDataAsset getAnimatedEmoji(string aKey)
        {
            foreach(animatedEmojis emojii in m_AnimatedEmoji)
            {
                if(string.Compare(emojii.Key,aKey) == 0)
                {
                    return emojii.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Property to access a list of items that needs to be displayed inside a history panel
        /// </summary>
        public List<ChatHistoryItemData> ChatHistoryDataList
        {
            // Returns the live list, not a copy. Entries that callers add show up the next time
            // SetupAndShowChatHistory runs, but not in rows that are already built.
            get { return m_ChatHistoryDataList; }
        }

        /// <summary>
        /// Method to set various controls based on the type of chat window.
        /// Since we use a Toggle group, the current active type is just the toggled states of toggle
        /// controls. Based on that, we display our presets panel or chat history panel
        /// </summary>
        /// <param name="a_iEnumID"></param>
        public void OnChatWindowTypeToggleChanged(int a_iEnumID)
        {
            // An int outside the enum, or 2 (NONE), falls through to the warning branch, and
            // neither panel changes.
            var chatWindowType = (ChatWindow)a_iEnumID;
            OnChatWindowTypeToggleChanged(chatWindowType);
        }

        private void OnChatWindowTypeToggleChanged(ChatWindow a_selectedChatWindow)
        {
            // The choice is stored before the switch, so an unsupported value still replaces
            // m_CurrentChatWindow.
            m_CurrentChatWindow = a_selectedChatWindow;

            switch(m_CurrentChatWindow)
            {
                case ChatWindow.HISTORY:
                {
                    m_HistoryToggle.isOn = true;
                    m_PresetsToggle.isOn = false;

                    m_PresetsPanel.SetActive(false);
                    m_HistoryPanel.SetActive(true);
                    SetupAndShowChatHistory();
                }break;

                case ChatWindow.PRESETS:
                {
                    m_HistoryToggle.isOn = false;
                    m_PresetsToggle.isOn = true;

                    m_PresetsPanel.SetActive(true);
                    m_HistoryPanel.SetActive(false);
                    SetupAndShowChatPresets();
                }break;
                default:
                {
                    Logger.Log.Warning("Unsupported ChatWindow type => {0}", m_CurrentChatWindow);
                }break;
            }
        }

        /// <summary>
        /// Releases the old rows, then builds one pooled row per ChatHistoryItemData in list order.
        /// The loading indicator is turned on and off again within this single call.
        /// </summary>
        private void SetupAndShowChatHistory()
        {
            m_LoadingIndicator.SetActive(true);
            foreach(ChatHistoryItem item in m_ChatHistoryItems)
            {
                 UnityPooler.GameObjectPool.Release(item.gameObject);
            }
            m_ChatHistoryItems.Clear();
            
            foreach(ChatHistoryItemData item in m_ChatHistoryDataList)
            {
               GameObject go = UnityPooler.GameObjectPool.Get(m_HistoryItemPrefab);
              
                    go.SetActive(true);

                    // Keeps the pooled object's x and y but takes the prefab's z, so a reused
                    // instance sits on the same depth as the template.
                    go.transform.position =  new Vector3(go.transform.position.x, go.transform.position.y, m_HistoryItemPrefab.transform.position.z);
                    go.transform.SetParent(m_HistoryItemPrefabParent.transform);
                    // Scale is reset after reparenting, because SetParent keeps the world
                    // transform by default and could leave a reused row scaled by its old parent.
                    go.transform.localScale = Vector3.one;
                    // Moves each row to the end as it is added, so the on-screen order matches the
                    // order of m_ChatHistoryDataList.
                    go.transform.SetAsLastSibling();
                    var entry = go.GetComponent<ChatHistoryItem>();
                    entry.PlayerAvatar = item.PlayerAvatar;
                    entry.PlayerName = item.PlayerName;
                    
                        // A message is shown in one of three ways, checked in this order: an
                        // animated emoji key plays its Spine asset with no text, a known text
                        // preset key is localized, and anything else is shown as raw text.
                        SkeletonDataAsset ani = UIController.Instance.InGameChat.getAnimatedEmoji(item.ChatMessage);
                    if(ani != null)
                    {
                        entry.EmoticonAnimated = ani;
                        entry.EmoticonURL = string.Empty;
                        entry.ChatMessage = string.Empty;

                    }
                    else
                    {
                        // List.Find returns null when no key matches, and the IsNullOrEmpty check
                        // below catches that case. Storing the key means each reader sees the
                        // preset in their own language.
                        string key = GameConfig.Config.ChatPresets.TextLocalKeys.Find(x => string.Equals(x, item.ChatMessage));
                        if (!string.IsNullOrEmpty(key))
                        {
                            entry.EmoticonAnimated = null;
                            entry.EmoticonURL = string.Empty;
                            entry.ChatMessage = InfinityEngine.Localization.ISILocalization.GetValueOf(item.ChatMessage);
                        }
                        else
                        {
                            entry.EmoticonAnimated = null;
                            entry.EmoticonURL = string.Empty;
                            entry.ChatMessage = item.ChatMessage;
                        }
                    

                    }
                    // Update timestamp
                    DateTime serverTime;
                    // When parsing fails, TryParse leaves serverTime at DateTime.MinValue, and the
                    // time-since text is built from that value.
                    DateTime.TryParse(item.Timestamp, out serverTime);
                    entry.Timestamp = MiscUtility.getTimeSinceString(serverTime);
                    

                    m_ChatHistoryItems.Add(entry);
                


            }

            // Forces the layout to recalculate now, so the rows just added are positioned in this
            // frame and not at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_HistoryItemPrefab.transform.parent.GetComponent<RectTransform>());

            m_LoadingIndicator.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the emoji rows from m_AnimatedEmoji and the text rows from GameConfig's
        /// TextLocalKeys. Each of the two lists is released and cleared before it is refilled.
        /// </summary>
        private void SetupAndShowChatPresets()
        {
            m_LoadingIndicator.SetActive(true);
            foreach(EmoticonChatPreset emoji in m_EmoticonPresets)
            {
                UnityPooler.GameObjectPool.Release(emoji.gameObject);
            }
            m_EmoticonPresets.Clear();

            foreach(animatedEmojis item in m_AnimatedEmoji)
            {
                GameObject go = UnityPooler.GameObjectPool.Get(m_EmoticonPresetPrefab);

              
                    go.SetActive(true);

                    go.transform.position =  new Vector3(go.transform.position.x, go.transform.position.y, m_EmoticonPresetPrefab.transform.position.z);
                    go.transform.SetParent(m_EmoticonPresetPrefabParent.transform);
                    go.transform.localScale = Vector3.one;
                    var entry = go.GetComponent<EmoticonChatPreset>();

                    // The row keeps the key, which OnEmoticonPresetClicked later sends as
                    // EmoticonID.
                    entry.SetAnimatedEmoji(item.Key, item.Value);

                
                m_EmoticonPresets.Add(entry);
                

            }            

            foreach(TextChatPreset text in m_TextChatPresets)
            {
                UnityPooler.GameObjectPool.Release(text.gameObject);
            }
            m_TextChatPresets.Clear();

            // Now setup the text presets
            foreach(var presetText in GameConfig.Config.ChatPresets.TextLocalKeys)
            {
                // Text preset rows show localized text. Clicks hand back the config key, in the
                // same order as these rows, so each reader shows it in its own language.
                GameObject go = UnityPooler.GameObjectPool.Get(m_TextPresetPrefab);

              
                    go.SetActive(true);

                    go.transform.position =  new Vector3(go.transform.position.x, go.transform.position.y, m_TextPresetPrefab.transform.position.z);
                    go.transform.SetParent(m_TextPresetPrefabParent.transform);
                    go.transform.localScale = Vector3.one;
                    var entry = go.GetComponent<TextChatPreset>();

                    entry.PresetText = InfinityEngine.Localization.ISILocalization.GetValueOf(presetText);

                
                m_TextChatPresets.Add(entry);
                
            }
            
            m_LoadingIndicator.SetActive(false);
        }

        public void OnCustomChatTextModified()
        {
            // The text is trimmed before the check, so input of only spaces, such as "   ", leaves
            // the send button disabled.
            m_SendButton.interactable = !string.IsNullOrEmpty(m_CustomChatInputField.text.Trim());
        }

        /// <summary>
        /// Action callback for when the player clicks on 'send' button after typing something
        /// into text field
        /// </summary>
        public Action<string> OnClickSendMessageCallback { get; set; }
        public void OnClickSendChatMessage()
        {
            // Text that is empty or only whitespace closes the popup and clears the field, and the
            // callback is not invoked.
            if (string.IsNullOrEmpty(m_CustomChatInputField.text.Trim()))
            {
                Hide();
                m_CustomChatInputField.text = string.Empty;
                return;
            }

            if (OnClickSendMessageCallback != null)
            {
                // Sends the text as typed, untrimmed. Trimming is used only for the emptiness
                // check.
                OnClickSendMessageCallback(m_CustomChatInputField.text);
            }

            // Reset the text and close the panel
            Hide();
            // The field is cleared after Hide, so the next Show starts with empty input, and
            // OnCustomChatTextModified disables send again.
            m_CustomChatInputField.text = string.Empty;
        }

        /// <summary>
        /// Action callback for when the player has clicked on the emoji to select
        /// </summary>
        public Action<string> OnEmoticonPresetClickedCallback { get; set; }
        public void OnEmoticonPresetClicked(EmoticonChatPreset a_Preset)
        {
            // The popup starts closing before the callback runs, and it closes even when no
            // callback is assigned.
            Hide();

            if (OnEmoticonPresetClickedCallback != null)
            {
                OnEmoticonPresetClickedCallback(a_Preset.EmoticonID);
            }
        }

        /// <summary>
        /// Action callback for when the player has clicked on the text preset
        /// </summary>
        public Action<string> OnTextPresetClickedCallback { get; set; }
        public void OnTextPresetClicked(TextChatPreset a_Preset)
        {
            Hide();

            if (OnTextPresetClickedCallback != null)
            {
                // The clicked row's index in m_TextChatPresets picks the config key. For example,
                // the third row (index 2) sends TextLocalKeys[2].
                OnTextPresetClickedCallback(GameConfig.Config.ChatPresets.TextLocalKeys[m_TextChatPresets.IndexOf(a_Preset)]);
            }
        }

        /// <summary>
        /// Fills the pool with 10 instances of each row prefab, then deactivates each template so
        /// it never shows in the layout. Rows taken from the pool are activated explicitly where
        /// they are built.
        /// </summary>
        void Awake()
        {
            UnityPooler.GameObjectPool.PopulatePool(m_HistoryItemPrefab, 10);
            m_HistoryItemPrefab.SetActive(false);

            UnityPooler.GameObjectPool.PopulatePool(m_EmoticonPresetPrefab, 10);
            m_EmoticonPresetPrefab.SetActive(false);

            UnityPooler.GameObjectPool.PopulatePool(m_TextPresetPrefab, 10);
            m_TextPresetPrefab.SetActive(false);
        }

        /// <summary>
        /// Forwards to Game.Instance so UI events wired in the inspector can trigger sounds by key.
        /// </summary>
        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }
        #endregion // PublicMethods

        #region PublicProperties
        /// <summary>
        /// Property to check is UI is active or not in hierarchy view
        /// </summary>
        public override bool IsShown 
        { 
            // Reads the main panel's own active flag. During the hide tween this stays true until
            // the rewind callback deactivates the panel.
            get { return m_MainPanel.activeSelf; }
        }

        /// <summary>
        /// Method to display UI in hierarchy view, override for handling any pre-processing
        /// that might be required before enabling all its child components
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Paired with the Pop in Hide, so the back button routes to this popup while it is
            // open.
            BackButtonHandler.PushToBackButtonStack(this);

            m_BlockerImage.SetActive(true);
            // The tweens are restarted by id, so only the animations named "blocker-fade" and
            // "transition-move" replay.
            m_BlockerFadeTween.DORestartById("blocker-fade");
            m_MainPanel.SetActive(true);
            m_TransitionScaleTween.DORestartById("transition-move");

            // Syncs the send button with any text left in the field before the panel is built.
            OnCustomChatTextModified();
            // Maps NONE to 0, which is PRESETS. Any other stored choice is reused, so after the
            // history panel was opened, the next Show reopens history.
            OnChatWindowTypeToggleChanged(m_CurrentChatWindow == ChatWindow.NONE ? 0 : (int)m_CurrentChatWindow);
        }

        /// <summary>
        /// Method to handle what happen to UI when user presses the back button. Can be overridden to
        /// handle any tweens to hide UI and then disabling it in the hierarchy view
        /// </summary>
        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            Hide();
        }

        /// <summary>
        /// Method to hide UI from hierarchy view, override for handling any post-processing
        /// job after all child components of this object are disabled.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            BackButtonHandler.PopFromBackButtonStack(this);

            // The rewind callback is attached before playing backwards, so the blocker is
            // deactivated only when the reverse fade reaches its start, not immediately.
            m_BlockerFadeTween.tween.OnRewind(() => { m_BlockerImage.SetActive(false); });
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
            // Same pattern as the blocker: the main panel stays active until its reverse scale
            // tween rewinds, which keeps IsShown true during the closing animation.
            m_TransitionScaleTween.tween.OnRewind(() => { m_MainPanel.SetActive(false); });
            m_TransitionScaleTween.DOPlayBackwardsById("transition-move");
        }
        #endregion // PublicProperties
    }
}
