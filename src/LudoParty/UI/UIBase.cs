/*
 * Base class for screens. Subclasses must report IsShown, while Show, both Hide overloads and
 * OnBackButtonPressed do nothing by default, so the default Hide(Action) never invokes its
 * callback.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace GaltaRio.LudoParty.UI
{
    public abstract class UIBase : MonoBehaviour
    {
        public abstract bool IsShown
        {
            get;
        }

        public virtual void Show ()
        {
        }

        public virtual void Hide ()
        {
        }

        public virtual void Hide (System.Action a_OnHideComplete)
        {
        }

        public virtual void OnBackButtonPressed ()
        {
        }
    }
}
