/*
 * Fills one ranking row with an avatar, name, status and coin gain, and shows or hides the row's
 * whole GameObject.
 */
using UnityEngine;
using TMPro;
using GaltaRio.ToolBox.Extensions;

namespace GaltaRio.LudoParty.UI
{
	public class RankItemUI : MonoBehaviour
	{
		[SerializeField] private ImageLoadingUI		_Avatar;
		[SerializeField] private TextMeshProUGUI 	_NameText;
		[SerializeField] private TextMeshProUGUI	_StatusText;
		[SerializeField] private GameObject			_CoinStackImage;
		[SerializeField] private TextMeshProUGUI	_AmountText;

		public void setData(string a_AvatarURL, string a_strName, string a_strStatus, long a_Amount)
		{
			_Avatar.setImage(a_AvatarURL);
			_NameText.text = a_strName;
			_StatusText.text = a_strStatus;

			// The amount field is optional: without it the coin image is also left untouched and
			// keeps its previous state.
			if( _AmountText != null )
			{
				if (_CoinStackImage != null)
				{
					_CoinStackImage.SetActive(a_Amount > 0);
				}
				// Only positive amounts get text, a plus sign followed by the DigitGroup3 result;
				// zero or negative clears it.
				_AmountText.text = (a_Amount > 0 ? "+" + a_Amount.ToString().DigitGroup3() : string.Empty );
			}
		}

		public void Show()
		{
			this.gameObject.SetActive(true);
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
	}
}
