/*
 * Shows one country option: SetData fills the name, flag image and selection state, and Show and
 * Hide switch the whole GameObject on or off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Country entry
/// </summary>
namespace GaltaRio.LudoParty.UI
{
    public class CountryEntry : MonoBehaviour
    {
        [SerializeField] private ImageLoadingUI _countryFlag;
        [SerializeField] private TextMeshProUGUI _countryName;
        [SerializeField] private Toggle _toggle;
        [SerializeField] GameObject _Selected;

        //Set the data
        public void SetData(string a_strFlagURL, string a_strName, bool a_bSelected)
        {
            _countryName.text = a_strName;
            // The toggle and the separate _Selected object are both set from the same flag here,
            // so the two agree after each call.
            _toggle.isOn = a_bSelected;
            _Selected.SetActive(a_bSelected);
            _countryFlag.setImage(a_strFlagURL);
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
