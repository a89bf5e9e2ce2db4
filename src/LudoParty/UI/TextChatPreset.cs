using UnityEngine;
using TMPro;

namespace GaltaRio.LudoParty.UI
{
	/// <summary>
	/// Text label for one preset row. A click sends the row's config key, not this text.
	/// </summary>
	public class TextChatPreset : MonoBehaviour
	{
		#region SerializedFields
		
		[SerializeField]
		private TextMeshProUGUI m_PresetChatText;

		#endregion
		
		#region PublicProperties
		/// <summary>
		/// Reads back the label itself.
		/// </summary>
		public string PresetText
        {
            get{ return m_PresetChatText.text; }
            set { m_PresetChatText.text = value; }
        }
		#endregion
	}
}
