/*
 * Shows a modal message with a title, an optional icon and up to two buttons, and queues requests
 * that cannot be shown yet. SetDataAndShow either fills the widgets and opens the dialog, or
 * stores the arguments in a pending list when the dialog is already open or the message is
 * lobby-only and the game is outside the lobby. Clicking a button hides the dialog and then runs
 * that button's callback. Once the close tween rewinds, Hide's callback deactivates the panel and
 * ShowPendinMessages opens the next eligible entry.
 */
using DG.Tweening;
using GaltaRio.ToolBox.Common.Core;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GaltaRio.LudoParty.UI
{
    public class MessageDialog : UIBase
    {
        /// <summary>
        /// Snapshot of one SetDataAndShow call, kept in the pending list until it can be shown.
        /// </summary>
        private class MessageData
        {
            public string Title;
            public Sprite Icon;
            public string Message;
            public string RedButtonText;
            public Action RedButtonCallback;
            public string GreenButtonText;
            public Action GreenButtonCallback;
            public bool RedButtonDefault;
            public bool ForLobbyOnly;

            public MessageData(string a_strTitle, Sprite a_Icon, string a_strMessage, string a_strRedButtonText, Action a_RedButtonCallback, string a_strGreenButtonText, Action a_GreenButtonCallback, bool aRedButtonDefault, bool aForLobbyOnly)
            {
                Title = a_strTitle;
                Icon = a_Icon;
                Message = a_strMessage;
                RedButtonText = a_strRedButtonText;
                RedButtonCallback = a_RedButtonCallback;
                GreenButtonText = a_strGreenButtonText;
                GreenButtonCallback = a_GreenButtonCallback;
                RedButtonDefault = aRedButtonDefault;
                ForLobbyOnly = aForLobbyOnly;
            }
        }

        [SerializeField]
        private TextMeshProUGUI m_TitleText = null;

        public string Title { get { return m_TitleText.text; } set { m_TitleText.text = value; } }

        [SerializeField]
        private Image m_Icon = null;

        /// <summary>
        /// A null sprite hides the icon object instead of showing an empty image.
        /// </summary>
        public Sprite Icon { get { return m_Icon.overrideSprite; } set { m_Icon.gameObject.SetActive(value != null); m_Icon.overrideSprite = value; } }

        [SerializeField]
        private TextMeshProUGUI m_MessageText = null;

        public string Message { get { return m_MessageText.text; } set { m_MessageText.text = value; } }

        [SerializeField]
        private GameObject m_RedButton = null;

        [SerializeField]
        private TextMeshProUGUI m_RedButtonText = null;

        /// <summary>
        /// Button visibility follows the text: null or empty hides the button, which also changes
        /// what OnBackButtonPressed does.
        /// </summary>
        public string RedButtonText { get { return m_RedButtonText.text; } set { m_RedButtonText.text = value; m_RedButton.SetActive(!string.IsNullOrEmpty(value)); } }

        [SerializeField]
        private GameObject m_GreenButton = null;

        [SerializeField]
        private TextMeshProUGUI m_GreenButtonText = null;

        public string GreenButtonText { get { return m_GreenButtonText.text; } set { m_GreenButtonText.text = value; m_GreenButton.SetActive(!string.IsNullOrEmpty(value)); } }
        /// <summary>
        /// Kept in arrival order; ShowPendinMessages takes from the front, skipping entries that
        /// cannot be shown yet.
        /// </summary>
        private List<MessageData> _messagePending = new List<MessageData>();
        /// <summary>
        /// Chooses which button the back key presses when both buttons are visible.
        /// </summary>
        private bool _RedButtonDefault = true;

        [SerializeField]
        private Sprite m_RatingDialogImage = null;
        public Sprite RatingDialogImage { get { return m_RatingDialogImage; } }

        /// <summary>
        /// Gets or sets the on red button clicked callback.
        /// </summary>
        /// <value>The on red button clicked callback.</value>
        public Action OnRedButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the red button clicked event.
        /// </summary>
        public void OnRedButtonClicked()
        {
            // Hide runs before the callback, but the panel stays active until the close tween
            // rewinds, so a dialog requested from the callback is queued and appears after this
            // one closes.
            Hide();
            if (OnRedButtonClickedCallback != null) OnRedButtonClickedCallback();
        }

        /// <summary>
        /// Gets or sets the on green button clicked callback.
        /// </summary>
        /// <value>The on green button clicked callback.</value>
        public Action OnGreenButtonClickedCallback { get; set; }

        /// <summary>
        /// Raises the green button clicked event.
        /// </summary>
        public void OnGreenButtonClicked()
        {
            Hide();
            if (OnGreenButtonClickedCallback != null) OnGreenButtonClickedCallback();
        }

        public void ShowPendinMessages()
        {
            // Called from Hide's rewind callback after the panel is deactivated; if something has
            // already reopened the dialog, the queue waits for the next close.
            if (IsShown)
                return;

            // Shows the first entry that may be shown now; the rest keep their place and flags
            // until this dialog closes again.
            for(int i=0;i<_messagePending.Count;i++)
            {
                MessageData msgData = _messagePending[i];
                if(msgData.ForLobbyOnly && !Game.Instance.IsInLobby)
                {
                    continue;
                }
                
                // Removing and then breaking out of the loop keeps it from reading a shifted
                // index. The entry is reshown with the lobby-only flag false, because the lobby
                // check has just passed.
                _messagePending.Remove(msgData);
                SetDataAndShow(msgData.Title, msgData.Icon, msgData.Message, msgData.RedButtonText, msgData.RedButtonCallback, msgData.GreenButtonText, msgData.GreenButtonCallback, msgData.RedButtonDefault, false);
                break;
            }
        }

        /// <summary>
        /// Example: called while a message is open, the arguments go to the end of the pending list
        /// and nothing on screen changes. Called with aForLobbyOnly outside the lobby while the
        /// dialog is closed, the message is also queued, and it waits until a later
        /// ShowPendinMessages call finds the game in the lobby.
        /// </summary>
        public void SetDataAndShow(string a_strTitle, Sprite a_Icon, string a_strMessage, string a_strRedButtonText, Action a_RedButtonCallback, string a_strGreenButtonText, Action a_GreenButtonCallback, bool aRedButtonDefault = true, bool aForLobbyOnly=false)
        {
            bool bPending = false;
            if(IsShown)
            {
                bPending = true;
            }
            else if(!Game.Instance.IsInLobby && aForLobbyOnly)
            {
                bPending = true;
            }
            else
            {
                Title = a_strTitle;
                Icon = a_Icon;
                Message = a_strMessage;
                RedButtonText = a_strRedButtonText;
                // Callbacks are replaced, not added, so each shown message owns both buttons'
                // actions.
                OnRedButtonClickedCallback = a_RedButtonCallback;
                GreenButtonText = a_strGreenButtonText;
                OnGreenButtonClickedCallback = a_GreenButtonCallback;
                _RedButtonDefault = aRedButtonDefault;

                Show();
            }
           

            if(bPending)
            {
                _messagePending.Add(new MessageData(a_strTitle, a_Icon, a_strMessage, a_strRedButtonText, a_RedButtonCallback, a_strGreenButtonText, a_GreenButtonCallback, aRedButtonDefault, aForLobbyOnly));
            }
            
        }
        
        public void PlaySound(string a_strKey)
        {
            Game.Instance.PlaySound(a_strKey);
        }

        [SerializeField]
        private GameObject m_BlockerImage = null;

        [SerializeField]
        private DOTweenAnimation m_BlockerFadeTween = null;

        [SerializeField]
        private GameObject m_MainPanel = null;

        [SerializeField]
        private DOTweenAnimation m_TransitionScaleTween = null;

        public override bool IsShown
        {
            get
            {
                return m_MainPanel.activeSelf;
            }
        }

        public override void Show()
        {
            base.Show();
            // Pushed so the back key reaches OnBackButtonPressed; Hide pops it.
            BackButtonHandler.PushToBackButtonStack(this);
            m_BlockerImage.gameObject.SetActive(true);
            m_BlockerFadeTween.DORestartById("blocker-fade");
            m_MainPanel.SetActive(true);
            m_TransitionScaleTween.DORestartById("transition-scale");
        }

        public override void OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // With both buttons visible, _RedButtonDefault picks one. With one visible, that
            // button is pressed. With neither visible, nothing here hides the dialog.
            if(m_GreenButton.activeSelf && m_RedButton.activeSelf)
            {
                if(_RedButtonDefault)
                {
                    OnRedButtonClicked();
                }
                else
                {
                    OnGreenButtonClicked();
                }
            }
            else if(m_GreenButton.activeSelf && !m_RedButton.activeSelf)
            {
                OnGreenButtonClicked();
            }
            else if (!m_GreenButton.activeSelf && m_RedButton.activeSelf)
            {
                OnRedButtonClicked();
            }
        }

        public override void Hide()
        {
            base.Hide();
            BackButtonHandler.PopFromBackButtonStack(this);
            // Each tween deactivates its object only on rewind, so both objects stay visible
            // during the backward play.
            m_BlockerFadeTween.tween.OnRewind(() =>
            {
                m_BlockerImage.SetActive(false);
            });
            m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
            m_TransitionScaleTween.tween.OnRewind(() =>
            {
                m_MainPanel.SetActive(false);
                // Runs after the panel is inactive, so IsShown is false and the next pending
                // message can open.
                ShowPendinMessages();
            });
            m_TransitionScaleTween.DOPlayBackwardsById("transition-scale");
        }
    }
}
