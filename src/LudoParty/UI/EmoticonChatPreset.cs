/*
 * Holds one emoticon choice and shows it either as a loaded image or as a looping Spine animation.
 * EmoticonID sets the ID and the image together. SetAnimatedEmoji stores the ID, passes an empty
 * URL to the image and plays the asset.
 */
using Spine.Unity;
using UnityEngine;

namespace GaltaRio.LudoParty.UI
{
    public class EmoticonChatPreset : MonoBehaviour
    {
        [SerializeField]
        ImageLoadingUI m_EmoticonImage;

        [SerializeField]
        SkeletonGraphic _emojiSkeletonGraphic;

        string m_EmoticonID = string.Empty;
        public string EmoticonID
        {
            get
            {
                return m_EmoticonID;
            }

            set
            {
                m_EmoticonID = value;
                m_EmoticonImage.setImage(value);
            }
        }

        public void SetAnimatedEmoji(string aID, SkeletonDataAsset anim)
        {
            m_EmoticonID = aID;
            // The stored ID is kept even though the image is given an empty URL.
            m_EmoticonImage.setImage(string.Empty);
            _emojiSkeletonGraphic.skeletonDataAsset = anim;
            _emojiSkeletonGraphic.Initialize(true);
            _emojiSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
        }

        private void Awake()
        {
            // Builds the skeleton without overwriting it and empties all tracks, so no animation
            // plays before SetAnimatedEmoji.
            _emojiSkeletonGraphic.Initialize(false);
            _emojiSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
        }
    }
}
