/*
 * Shows one avatar option: SetData loads the image, sets the toggle and keeps the URL, and Show
 * and Hide switch the whole GameObject on or off.
 */
using UnityEngine;
using UnityEngine.UI;
namespace GaltaRio.LudoParty.UI
{
    public class AvatarEntry : MonoBehaviour
    {
        /// <summary>
        /// Set by SetData, not in the Inspector.
        /// </summary>
        [HideInInspector]
        public string AvatarURL = string.Empty;
        [SerializeField] private ImageLoadingUI m_AvatarImage;
        [SerializeField] private Toggle m_AvatarToggle;
        //Set the data
        public void SetData(string a_strAvatarURL, bool a_bIsSelected)
        {
            m_AvatarImage.setImage(a_strAvatarURL);
            m_AvatarToggle.isOn = a_bIsSelected;
            AvatarURL = a_strAvatarURL;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

    }
}
