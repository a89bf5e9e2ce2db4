/*
 * Holds the display data for one friend entry. Name and status read and write the text fields
 * directly. The avatar URL is passed on to the image loader. The player ID lives only in a field
 * that starts empty.
 */
using UnityEngine;
using TMPro;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
    public class FriendItemUI : MonoBehaviour
    {
        [SerializeField]
        private ImageLoadingUI m_Avatar;
        [SerializeField]
        private TextMeshProUGUI m_NameText;
        [SerializeField]
        private TextMeshProUGUI m_StatusText;

        private string _playerID = string.Empty;

        public string AvatarURL
        {
            // The avatar URL is write-only: it is passed on to the loader and cannot be read back.
            set
            {
                m_Avatar.setImage(value);
            }
        }

        public string Name
        {
            get { return m_NameText.text; }
            set { m_NameText.text = value; }
        }

        public string Status
        {
            get { return m_StatusText.text; }
            set { m_StatusText.text = value; }
        }

        public string PlayerID
        {
            get { return _playerID; }
            set { _playerID = value; }
        }
    }
}
