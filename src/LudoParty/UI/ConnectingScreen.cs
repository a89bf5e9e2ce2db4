/*
 * Shows a modal "connecting" panel with an optional message over a blocking image, and animates
 * both in and out with DOTween animations. Show sets the message, registers with the back-button
 * list and restarts the fade and scale tweens. Hide clears the message, unregisters, and plays
 * both tweens backwards. Each object is switched off only when its tween has rewound, so IsShown
 * stays true until the scale tween finishes going back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
    public class ConnectingScreen : UIBase
    {
        [SerializeField]
        private TextMeshProUGUI _textMessage;
        [SerializeField]
        private GameObject m_BlockerImage;
        [SerializeField]
        private DOTweenAnimation m_BlockerFadeTween;
        [SerializeField]
        private GameObject m_MainPanel;
        [SerializeField]
        private DOTweenAnimation m_TransitionScaleTween;

        public string Message
        {
            get { return _textMessage.text; }
            set
            {
                // A null or empty message hides the text object. The parent layout is rebuilt at
                // once so its size fits the new text in the same frame.
                _textMessage.gameObject.SetActive(!string.IsNullOrEmpty(value));
                _textMessage.text = value;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_textMessage.transform.parent.GetComponent<RectTransform>());
            }
        }

        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }

        public override bool IsShown
        {
            get { return m_MainPanel.activeSelf; }
        }

        void Awake()
        {
            // Starts with no text, so the message object begins hidden.
            Message = string.Empty;
        }

        public void Show(string a_Message)
        {
            Message = a_Message;
            Show();
        }

        public override void Show()
        {
            base.Show();

            BackButtonHandler.PushToBackButtonStack(this);

            // If an earlier show is still animating, both tweens jump to their end before being
            // restarted, so the new show starts from a settled state.
            if (m_TransitionScaleTween.tween != null && m_TransitionScaleTween.tween.IsPlaying())
            {
                if (m_BlockerFadeTween.tween != null)
                    m_BlockerFadeTween.tween.Complete();

                if (m_TransitionScaleTween.tween != null)
                    m_TransitionScaleTween.tween.Complete();
            }

            m_BlockerImage.SetActive(true);
            m_BlockerFadeTween.DORestartById("blocker-fade");

            m_MainPanel.SetActive(true);
            m_TransitionScaleTween.DORestartById("transition-scale");
        }

        public override void Hide()
        {
            base.Hide();

            Message = string.Empty;

            BackButtonHandler.PopFromBackButtonStack(this);

            // The callbacks turn the objects off only after the reverse animation reaches the
            // start, so the panel fades out before it disappears.
            m_BlockerFadeTween.tween.OnRewind(delegate
            {
                m_BlockerImage.SetActive(false);
            });
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");

            m_TransitionScaleTween.tween.OnRewind(delegate
            {
                m_MainPanel.SetActive(false);
            });
            m_TransitionScaleTween.DOPlayBackwardsById("transition-scale");
        }
    }
}
