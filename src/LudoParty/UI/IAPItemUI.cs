/*
 * Presents one purchasable item card by writing values into its text and image widgets, and some
 * setters also show or hide decorations. ID and IAPType are kept in fields for callers to read
 * back, while the other getters read straight from widget text.
 */
using UnityEngine;
using TMPro;
using InfinityEngine.Localization;
using GaltaRio.ToolBox.Common.Core;
using DG.Tweening;

namespace GaltaRio.LudoParty.UI
{
	public class IAPItemUI : MonoBehaviour
	{
#pragma warning disable 0649
		[SerializeField]
		ImageLoadingUI m_Icon;

		[SerializeField]
		GameObject m_MultiplierBG;
		[SerializeField]
		TextMeshProUGUI m_MultiplierText;

		private long _multiplier;

		[SerializeField]
		TextMeshProUGUI m_ValueText;
		[SerializeField]
		TextMeshProUGUI m_OldValueText;
		[SerializeField]
		TextMeshProUGUI m_CostText;

		[SerializeField]
		GameObject m_TagBG;
		[SerializeField]
		TextMeshProUGUI m_TagText;


		string m_ID = string.Empty;
		public string ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		IAPType m_IAPType = IAPType.NONE;
		public IAPType IAPType
		{
			get
			{
				return m_IAPType;
			}
			set
			{
				m_IAPType = value;
			}
		}

		/// <summary>
		/// Write-only; the URL goes to the image loader, and nothing is stored here.
		/// </summary>
		public string IconURL
		{
			set
			{
				m_Icon.setImage(value);
			}
		}

		public long Multiplier
		{
			get
			{
				return _multiplier;
			}
			set
			{
				_multiplier = value;
				// The badge shows only above zero, but the text is formatted anyway, e.g. 25 fills
				// "multiplier_percent" with "25".
				m_MultiplierBG.SetActive(_multiplier > 0);
				m_MultiplierText.text = InfinityEngine.Localization.ISILocalization.GetFormatedValueOf("multiplier_percent", value.ToString());
			}
		}

		public string Value
		{
			get
			{
				return m_ValueText.text;
			}
			set
			{
				m_ValueText.text = value; 
			}
		}
		public string OldValue
		{
			get
			{
				return m_OldValueText.text;
			}
			set
			{
				m_OldValueText.text = value;
				// A null or empty value hides the old-value label.
				m_OldValueText.gameObject.SetActive(!string.IsNullOrEmpty(value));
			}
		}
		public string Cost
		{
			get
			{
				return m_CostText.text;
			}
			set
			{
				m_CostText.text = value;
			}
		}

		public string Tag
		{
			get
			{
				return m_TagText.text;
			}
			set
			{
				m_TagText.text = value;
				// The tag background appears only when the tag text is non-empty.
				m_TagBG.SetActive(!string.IsNullOrEmpty(value));
			}
		}
	}
}
