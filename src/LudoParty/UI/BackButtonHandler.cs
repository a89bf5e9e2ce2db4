/*
 * Keeps a static, last-in list of open UI widgets so the back key reaches the most recently pushed
 * one. Widgets push themselves when shown and remove themselves when hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
    class BackButtonHandler : MonoBehaviour
    {
        static List<UIBase> m_WidgetList = new List<UIBase>();

        /// <summary>
        /// A widget pushed twice stays listed twice, and each Remove call takes out only one copy.
        /// </summary>
        public static void PushToBackButtonStack(UIBase a_UIWidget)
        {
            m_WidgetList.Add(a_UIWidget);
        }

        public static void PopFromBackButtonStack(UIBase a_UIWidget)
        {
            m_WidgetList.Remove(a_UIWidget);
        }

        public static bool ProcessBackKey()
        {
            // Only the newest entry is handled. It is not removed here, so it stays listed until
            // something pops it. With an empty list this returns false and plays no sound.
            if (m_WidgetList.Count > 0)
            {
                UIBase uiWidget = m_WidgetList[m_WidgetList.Count - 1];

                Game.Instance.PlaySound("close");

                uiWidget.OnBackButtonPressed();

                return true;
            }

            return false;
        }
    }
}
