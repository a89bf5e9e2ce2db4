/*
 * A chat-history row component plus a plain data holder for the same fields. Each property setter
 * on ChatHistoryItem pushes a value into a serialized child widget. The emoticon and message
 * setters also toggle their containers on empty or null input and force an immediate layout
 * rebuild so the row resizes in the same frame. ChatHistoryItemData only stores avatar, name,
 * message and timestamp strings, each starting empty; nothing here copies it into a row.
 */
using GaltaRio.ToolBox.Common.Core;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    public class ChatHistoryItem : MonoBehaviour
    {
        [SerializeField]
        ImageLoadingUI m_PlayerAvatar;
        public string PlayerAvatar
        {
            set
            {
                m_PlayerAvatar.setImage(value);
            }
        }

        [SerializeField]
        TextMeshProUGUI m_PlayerNameText;
        public string PlayerName
        {
            get
            {
                return m_PlayerNameText.text;
            }

            set
            {
                m_PlayerNameText.text = value;
            }
        }

        [SerializeField]
        ImageLoadingUI m_EmoticonImage;
        public string EmoticonURL
        {
            set
            {
                m_EmoticonImage.setImage(value);
                m_EmoticonImage.gameObject.SetActive(string.IsNullOrEmpty(value) == false);
                // Rebuilds the emoticon's parent at once, so layout groups pick up the new
                // visibility now instead of on a later layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_EmoticonImage.transform.parent.GetComponent<RectTransform>());
            }
        }

        [SerializeField]
        SkeletonGraphic _emojiSkeletonGraphic;
        public SkeletonDataAsset EmoticonAnimated
        {
            set
            {
                // The skeleton's parent is toggled, so a null asset hides the whole animated-emoji
                // container.
                _emojiSkeletonGraphic.transform.parent.gameObject.SetActive(value != null);
                if (value != null)
                {
                    _emojiSkeletonGraphic.skeletonDataAsset = value;
                    // Initialize(true) rebuilds the skeleton from the new asset. The looping
                    // "animation" clip then plays on track 1.
                    _emojiSkeletonGraphic.Initialize(true);
                    _emojiSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
                }

                // Rebuilds the same container as EmoticonURL, the emoticon image's parent.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_EmoticonImage.transform.parent.GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Builds the skeleton from whatever asset it already has without overwriting it. It then
        /// sets every track to empty with zero mix time, so nothing shows until EmoticonAnimated
        /// assigns an asset.
        /// </summary>
        private void Awake()
        {
            _emojiSkeletonGraphic.Initialize(false);
            _emojiSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
        }

        [SerializeField]
        TextMeshProUGUI m_ChatText;
        public string ChatMessage
        {
            get
            {
                return m_ChatText.text;
            }

            set
            {
                m_ChatText.text = value;
                // The text's parent, the message bubble, is active only for a non-empty message.
                m_ChatText.gameObject.transform.parent.gameObject.SetActive(string.IsNullOrEmpty(value) == false);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_ChatText.transform.parent.GetComponent<RectTransform>());
            }
        }

        [SerializeField]
        TextMeshProUGUI m_TimestampText;
        public string Timestamp
        {
            get
            {
                return m_TimestampText.text;
            }

            set
            {
                m_TimestampText.text = value;
            }
        }
    }

    /// <summary>
    /// Each field starts as string.Empty, so a reader gets null only if a setter stored null.
    /// </summary>
    public class ChatHistoryItemData
    {
        string m_PlayerAvatar = string.Empty;
        public string PlayerAvatar
        {
            get
            {
                return m_PlayerAvatar;
            }

            set
            {
                m_PlayerAvatar = value;
            }
        }

        string m_PlayerName = string.Empty;
        public string PlayerName
        {
            get
            {
                return m_PlayerName;
            }

            set
            {
                m_PlayerName = value;
            }
        }

        string m_ChatMessage = string.Empty;
        public string ChatMessage
        {
            get
            {
                return m_ChatMessage;
            }

            set
            {
                m_ChatMessage = value;
            }
        }

        string m_TimestampText = string.Empty;
        public string Timestamp
        {
            get
            {
                return m_TimestampText;
            }

            set
            {
                m_TimestampText = value;
            }
        }
    }
}
