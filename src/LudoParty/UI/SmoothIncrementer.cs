using System;
using System.Collections;
using GaltaRio.ToolBox.Common.Core;
using UnityEngine;

namespace GaltaRio.LudoParty.UI
{
    /// <summary>
    /// Moves a value from one number to another over time, handing every intermediate value to a
    /// callback once per frame. The runs live on this object, not on the caller's, so a ramp keeps
    /// going while the screen that started it is hidden.
    /// </summary>
    public class SmoothIncrementer : SingletonBehaviour<SmoothIncrementer>
    {
        /// <summary>
        /// Length of a whole-number count, e.g. a balance counting up to its new value.
        /// </summary>
        const float COUNT_DURATION = 1f;

        /// <summary>
        /// Goes from a_From to a_To in a_Duration seconds. a_Continue is asked before every step and
        /// a false answer ends the run at once, without a further step. When the run is not ended
        /// early, the last value handed on is exactly a_To.
        /// </summary>
        public static void Do(Action<float> a_OnStep, float a_From, float a_To, float a_Duration, Func<bool> a_Continue)
        {
            Instance.StartCoroutine(Instance._run(a_OnStep, a_From, a_To, a_Duration, a_Continue));
        }

        /// <summary>
        /// Counts whole numbers from a_From to a_To in COUNT_DURATION seconds, with the same rules as
        /// the float version. The steps before the last are rounded toward a_From, so a_To is handed
        /// on once only, as the last value.
        /// </summary>
        public static void Do(Action<long> a_OnStep, long a_From, long a_To, Func<bool> a_Continue)
        {
            Do((float a_Progress) =>
            {
                a_OnStep(a_Progress >= 1f ? a_To : a_From + (long)((a_To - a_From) * (double)a_Progress));
            }, 0f, 1f, COUNT_DURATION, a_Continue);
        }

        IEnumerator _run(Action<float> a_OnStep, float a_From, float a_To, float a_Duration, Func<bool> a_Continue)
        {
            float fElapsed = 0f;
            while (true)
            {
                yield return null;

                if (!a_Continue())
                {
                    yield break;
                }

                fElapsed += Time.deltaTime;
                float fProgress = a_Duration > 0f ? Mathf.Clamp01(fElapsed / a_Duration) : 1f;
                if (fProgress >= 1f)
                {
                    a_OnStep(a_To);
                    yield break;
                }
                a_OnStep(Mathf.Lerp(a_From, a_To, fProgress));
            }
        }
    }
}
