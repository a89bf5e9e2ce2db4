using UnityEngine;
using TMPro;

namespace GaltaRio.LudoParty.UI
{
	/// <summary>
	/// Text label for one preset row. The displayed text is the value returned on click.
	/// </summary>
	public class TextChatPreset : MonoBehaviour
	{
		#region SerializedFields
		
		[SerializeField]
		private TextMeshProUGUI m_PresetChatText;

		#endregion
		
		#region PublicProperties
		/// <summary>
		/// Reads back the label itself, so whatever the setter wrote is what the click callback
		/// sends.
		/// </summary>
		public string PresetText
        {
            get{ return m_PresetChatText.text; }
            set { m_PresetChatText.text = value; }
        }
		#endregion
	}
}
