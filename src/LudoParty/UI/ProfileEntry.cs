/*
 * A Unity UI row that shows a title and value, toggles between two background images, and copies
 * the value text to the clipboard when clicked, if copying was enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
	public class ProfileEntry : MonoBehaviour 
	{
		[SerializeField]
		Image _darkBG;
		[SerializeField]
		Image _faintBG;
		bool _bCopyOnClick;
		[SerializeField]
		TMPro.TextMeshProUGUI _Title;
		[SerializeField]
		TMPro.TextMeshProUGUI _Value;

		/// <summary>
		/// Exactly one of the two backgrounds stays active after each call.
		/// </summary>
		public void SetBG(bool bDark)
		{
			_darkBG.gameObject.SetActive(bDark);
			_faintBG.gameObject.SetActive(!bDark);
		}

		public bool CopyOnClick
		{
			set
			{
				_bCopyOnClick = value;
			}
		}

		/// <summary>
		/// Does nothing unless CopyOnClick was set to true, since the flag defaults to false.
		/// </summary>
		public void onClickEntry()
		{
			if(_bCopyOnClick)
			{
				UniClipboard.SetText(_Value.text);
			}
		}

		public void SetText(string aStrTitle, string aStrValue)
		{
			_Title.text = aStrTitle;
			_Value.text = aStrValue;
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
