/*
 * Applies a configured scale at start on tall screens: 2436/1125 is 2 in integer division and
 * qualifies, while 1920/1080 is 1 and does not.
 */
using UnityEngine;

namespace GaltaRio.LudoParty.UI
{
    public class IPhoneXScaler : MonoBehaviour
    {
        [SerializeField]
        private Vector3 m_iPhoneXScale = Vector3.one;

        private void Start ()
        {
            if (Screen.height / Screen.width >= 2)
            {
                transform.localScale = m_iPhoneXScale;
            }
        }
    }
}
