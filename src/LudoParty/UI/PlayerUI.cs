/*
 * One player's seat panel for a Ludo match. It drives the avatar and name, the invite or searching
 * state, the dice roll animation and its sounds, a row of up to six available dice results, a turn
 * countdown slider with a vibration alarm, chat and emoji bubbles, an XP burst and the show/hide
 * transition. Most click handlers forward to assignable Action callbacks. Timer IDs,
 * _isDiceRolling and _bAbortTurnTimer carry state between calls and timer or incrementer
 * callbacks. rollDice stops the turn countdown and setting Dice ends the roll. Show resets the
 * dice, arrow, replay button and result slots.
 */
using DG.Tweening;
using InfinityEngine.Localization;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    public class PlayerUI : MonoBehaviour
    {
        /// <summary>
        /// Fraction of turn time left at or below which the alarm may start; for a 20 s turn that
        /// is the last 5 s.
        /// </summary>
        const float VIBRATION_THRESHOLD = 0.25f;

        Ludo.Gameplay.Player _linkedPlayer = null;

        public Ludo.Gameplay.Player LinkedPlayer
        {
            get
            {
                return _linkedPlayer;
            }
            set
            {
                _linkedPlayer = value;
            }
        }

        [SerializeField]
        GameObject _homeLock;
        public bool HomeLock
        {
            get
            {
                return _homeLock.activeSelf;
            }

            set
            {
                _homeLock.SetActive(value);
            }
        }

        [SerializeField]
        List<GameObject> _playerPanelObjects;
        [SerializeField]
        List<GameObject> _invitePanelObjects;
        bool _InviteShown;
        public bool InviteShown { get { return _InviteShown; } }
        /// <summary>
        /// Invite objects are active exactly when player-panel objects are inactive.
        /// </summary>
        public bool ShowInvite
        {
            set
            {
                _InviteShown = value;

                foreach (GameObject o in _playerPanelObjects)
                {
                    o.SetActive(value == false);
                }

                foreach (GameObject o in _invitePanelObjects)
                {
                    o.SetActive(value == true);
                }
            }
        }

        /// <summary>
        /// ID of the periodic searching timer; -1 means none is stored.
        /// </summary>
        long _searchingTimerID = -1;

        public bool ShowSearching
        {
            set
            {
                if (value == true)
                {
                    Name = ISILocalization.GetValueOf("searching");

                    // Every 0.25 s on the REALTIME clock, a click sound plays and a random
                    // configured avatar is shown.
                    _searchingTimerID = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.PERIODIC, TimerClock.REALTIME, 0.25f, null, (long a_ID, System.Object a_Object) =>
                    {
                        if (_searchingTimerID == -1)
                        {
                            return; // Event fired first time before we set _searchingTimerID.
                        }

                        PlaySound("click");
                        AvatarURL = GameConfig.Config.Avatars[Helpers.Range(Helpers.getRNG(), 0, GameConfig.Config.Avatars.Count - 1)];
                    });
                }
                else
                {
                    // Resetting to -1 also lets the callback guard above skip work.
                    SingletonBehaviour<TimerManager>.Instance.removeTimer(_searchingTimerID);
                    _searchingTimerID = -1;
                }
            }
        }

        public Action<PlayerUI> OnClickInviteCallback { get; set; }
        /// <summary>
        /// Forwards the PlayerUI it is given, not necessarily this one.
        /// </summary>
        public void OnClickInvite(PlayerUI aPlayer)
        {
            if (OnClickInviteCallback != null)
                OnClickInviteCallback(aPlayer);
        }

        [SerializeField]
        ImageLoadingUI m_Avatar;
        public string AvatarURL { set { m_Avatar.setImage(value); } }

        [SerializeField]
        TextMeshProUGUI _name;
        public string Name { set { _name.text = value; } }

        [SerializeField]
        SkeletonGraphic _medalSkeletonGraphic;
        public SkeletonDataAsset Medal
        {
            set
            {
                _medalSkeletonGraphic.skeletonDataAsset = value;
                _medalSkeletonGraphic.Initialize(true);
                _medalSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
            }
        }

        [SerializeField]
        GameObject _replayButton;
        bool _bReplayButtonVisible = false;
        /// <summary>
        /// The value is remembered so stopTurnAnimation can restore the button after a turn.
        /// </summary>
        public bool ReplayButtonVisible
        {
            get
            {
                return _bReplayButtonVisible;
            }
            set
            {
                _bReplayButtonVisible = value;
                _replayButton.SetActive(value);
            }
        }

        public Action<PlayerUI> OnClickPlayerInfoCallback { get; set; }
        public void OnClickPlayerInfo()
        {
            if (OnClickPlayerInfoCallback != null)
                OnClickPlayerInfoCallback(this);
        }

        [SerializeField]
        TextMeshProUGUI _replayButtonAmount;
        public string ReplayButtonAmount { set { _replayButtonAmount.text = value; } }

        public Action OnClickReplayCallback { get; set; }
        public void OnClickReplay()
        {
            if (OnClickReplayCallback != null)
                OnClickReplayCallback();
        }

        [SerializeField]
        SkeletonGraphic _xpSkeletonGraphic;

        public void PlayXPAnimation(bool bPlaySound = true)
        {
            if(bPlaySound)
            {
                PlaySound("get-xp");
            }

            _xpSkeletonGraphic.gameObject.SetActive(true);
            // One-shot play; on completion the tracks are emptied and the object hidden again,
            // matching its state after Awake.
            _xpSkeletonGraphic.AnimationState.SetAnimation(1, "animation", false).Complete += delegate (Spine.TrackEntry trackEntry)
            {
                _xpSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
                _xpSkeletonGraphic.gameObject.SetActive(false);
            };
        }

        [SerializeField]
        public List<LudoPawnController> Pawns;

        public Action<LudoPawnController> OnClickPawn { get; set; }

        [SerializeField]
        ImageLoadingUI _emoji;
        [SerializeField]
        SkeletonGraphic _emojiSkeletonGraphic;
        [SerializeField]
        DOTweenAnimation _emojiShowTween;
        [SerializeField]
        TextMeshProUGUI _chatText;
        [SerializeField]
        DOTweenAnimation _chatTextShowTween;

        /// <summary>
        /// The chat-text bubble retracts before the emoji bubble plays. The pending HideChat is
        /// cancelled and rescheduled, so only the latest message's timer fires. Messages at t=0 and
        /// t=3 hide at t=8.
        /// </summary>
        public void ShowEmoji(string aURL)
        {
            _chatTextShowTween.DOPlayBackwards();

            _emoji.setImage(aURL);
            _emojiShowTween.DORestart();

            CancelInvoke("HideChat");
            Invoke("HideChat", 5);
        }

        /// <summary>
        /// Passes an empty URL to the static emoji image and loops the Spine asset on track 1
        /// inside the same bubble.
        /// </summary>
        public void ShowAnimatedEmoji(SkeletonDataAsset anim)
        {
            _chatTextShowTween.DOPlayBackwards();

            _emoji.setImage(string.Empty);
            _emojiSkeletonGraphic.skeletonDataAsset = anim;
            _emojiSkeletonGraphic.Initialize(true);
            _emojiSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
            _emojiShowTween.DORestart();

            CancelInvoke("HideChat");
            Invoke("HideChat", 5);
        }

        public void ShowChatText(string aMessage)
        {
            _emojiShowTween.DOPlayBackwards();

            _chatText.text = aMessage;
            _chatTextShowTween.DORestart();

            CancelInvoke("HideChat");
            Invoke("HideChat", 5);
        }

        public void HideChat()
        {
            _emojiShowTween.DOPlayBackwards();
            _chatTextShowTween.DOPlayBackwards();

            // Empties the emoji skeleton's tracks so the animation stops with the bubble.
            _emojiSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
        }

        public Action OnClickChatCallback { get; set; } = null;
        public void OnClickChat()
        {
            if (OnClickChatCallback != null)
                OnClickChatCallback();
        }

        [SerializeField]
        SkeletonGraphic _diceSkeletonGraphic;
        [SerializeField]
        Image _diceImage;
        [SerializeField]
        Button _diceButton;

        /// <summary>
        /// ID of the one-shot timer that starts the loop sound once the start clip ends; -1 means
        /// none is pending.
        /// </summary>
        long _loopSoundTimer = -1;

        public bool DiceInteractable
        {
            get { return _diceButton.interactable; }
            set { _diceButton.interactable = value; }
        }

        /// <summary>
        /// Swaps the spinning skeleton back to the static die image, empties its tracks, cancels a
        /// pending loop-sound timer and clears the rolling flag.
        /// </summary>
        public void StopRolling()
        {
            _diceSkeletonGraphic.gameObject.SetActive(false);
            _diceImage.gameObject.SetActive(true);

            _diceSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
            if (_loopSoundTimer != -1)
            {
                SingletonBehaviour<TimerManager>.Instance.removeTimer(_loopSoundTimer);
                _loopSoundTimer = -1;
            }

            _isDiceRolling = false;
        }

        /// <summary>
        /// Takes a 1-based face value. Dice = 6 shows DiceSprite[5]. Values outside
        /// 1..DiceSprite.Count are ignored and the roll keeps going.
        /// </summary>
        public int Dice
        {
            set
            {
                // make index conform
                --value;

                if (value >= 0 && value < SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite.Count)
                {
                    _diceImage.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[value];

                    StopRolling();
                }
            }
        }

        bool _isDiceRolling = false;
        public bool IsDiceRolling { get { return _isDiceRolling; } }

        /// <summary>
        /// Sounds are chosen on every call, but the animation starts only once per roll. With
        /// aPlayLoopSound, the start clip plays and a GAMETIME timer starts the loop after the
        /// start clip's duration. Otherwise the end clip plays if the loop was already playing,
        /// else the single roll clip plays.
        /// </summary>
        public void rollDice(bool aPlayLoopSound = false)
        {
            bool bSoundWasPlaying = false;
            // Read before any sound is started here, so it reflects the loop from a previous call.
            if (SingletonBehaviour<Game>.Instance.IsSoundBeingPlayed("dice-roll-v2-loop"))
            {
                bSoundWasPlaying = true;
            }

            if (_loopSoundTimer != -1)
            {
                SingletonBehaviour<TimerManager>.Instance.removeTimer(_loopSoundTimer);
                _loopSoundTimer = -1;
            }

            if (aPlayLoopSound)
            {
                SingletonBehaviour<Game>.Instance.PlaySound("dice-roll-v2-start");
                _loopSoundTimer = SingletonBehaviour<TimerManager>.Instance.addTimer(TimerType.ONESHOT, TimerClock.GAMETIME, SingletonBehaviour<Game>.Instance.GetSoundDuration("dice-roll-v2-start"), null, (long id, System.Object context) =>
                {
                    // Cleared first so later StopRolling or rollDice calls don't remove an already
                    // fired timer.
                    _loopSoundTimer = -1;
                    SingletonBehaviour<Game>.Instance.PlaySound("dice-roll-v2-loop", true);
                });
            }
            else
            {
                if (bSoundWasPlaying)
                {
                    SingletonBehaviour<Game>.Instance.PlaySound("dice-roll-v2-end");
                }
                else
                {
                    SingletonBehaviour<Game>.Instance.PlaySound("dice-roll-v2");
                }
            }

            // A second call during a roll only changes the sound.
            if (_isDiceRolling == true)
                return;

            _diceSkeletonGraphic.gameObject.SetActive(true);
            _diceImage.gameObject.SetActive(false);
            // Plays the roll animation at double speed.
            _diceSkeletonGraphic.AnimationState.TimeScale = 2;
            _diceSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
            _isDiceRolling = true;
            // Aborts the turn countdown and empties the slider once the roll starts.
            stopTurnAnimation(true);
        }

        public Action OnClickRollDiceCallback { get; set; }
        public void OnClickRollDice()
        {
            if (OnClickRollDiceCallback != null)
                OnClickRollDiceCallback();
        }

        [SerializeField]
        GameObject m_DiceRoll1;
        [SerializeField]
        Image m_DiceRollImage1;
        public GameObject DiceRoll1
        {
            get
            {
                return m_DiceRoll1;
            }
        }

        [SerializeField]
        GameObject m_DiceRoll2;
        [SerializeField]
        Image m_DiceRollImage2;
        public GameObject DiceRoll2
        {
            get
            {
                return m_DiceRoll2;
            }
        }

        [SerializeField]
        GameObject m_DiceRoll3;
        [SerializeField]
        Image m_DiceRollImage3;
        public GameObject DiceRoll3
        {
            get
            {
                return m_DiceRoll3;
            }
        }

        [SerializeField]
        GameObject m_DiceRoll4;
        [SerializeField]
        Image m_DiceRollImage4;
        public GameObject DiceRoll4
        {
            get
            {
                return m_DiceRoll4;
            }
        }

        [SerializeField]
        GameObject m_DiceRoll5;
        [SerializeField]
        Image m_DiceRollImage5;
        public GameObject DiceRoll5
        {
            get
            {
                return m_DiceRoll5;
            }
        }

        [SerializeField]
        GameObject m_DiceRoll6;
        [SerializeField]
        Image m_DiceRollImage6;
        public GameObject DiceRoll6
        {
            get
            {
                return m_DiceRoll6;
            }
        }

        public void ClearAvailableRollDice()
        {
            m_DiceRoll1.SetActive(false);
            m_DiceRoll2.SetActive(false);
            m_DiceRoll3.SetActive(false);
            m_DiceRoll4.SetActive(false);
            m_DiceRoll5.SetActive(false);
            m_DiceRoll6.SetActive(false);
        }

        /// <summary>
        /// Takes a 1-based value and fills the first inactive slot of 1 to 5. When those are all
        /// active it writes slot 6, replacing what it held. The index isn't range-checked, so the
        /// value must lie in 1..DiceSprite.Count. Adding 6 then 3 shows DiceSprite[5] in slot 1 and
        /// DiceSprite[2] in slot 2.
        /// </summary>
        public void AddAvailableRollDice(int a_iValue)
        {
            --a_iValue;

            if (!m_DiceRoll1.activeSelf)
            {
                m_DiceRollImage1.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                DiceRoll1.SetActive(true);
            }
            else if (!m_DiceRoll2.activeSelf)
            {
                m_DiceRollImage2.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                DiceRoll2.SetActive(true);
            }
            else if (!m_DiceRoll3.activeSelf)
            {
                m_DiceRollImage3.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                DiceRoll3.SetActive(true);
            }
            else if (!m_DiceRoll4.activeSelf)
            {
                m_DiceRollImage4.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                DiceRoll4.SetActive(true);
            }
            else if (!m_DiceRoll5.activeSelf)
            {
                m_DiceRollImage5.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                DiceRoll5.SetActive(true);
            }
            else
            {
                m_DiceRollImage6.overrideSprite = SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                DiceRoll6.SetActive(true);
            }
        }

        [SerializeField]
        GameObject _TurnArrow;

        public bool IsTurnArrowActive { get { return _TurnArrow.activeSelf; } }

        [SerializeField]
        Slider _TurnSlider;
        /// <summary>
        /// Read by the incrementer's condition in startTurnAnimation; setting it ends that
        /// countdown.
        /// </summary>
        bool _bAbortTurnTimer = false;
        /// <summary>
        /// Guards against starting a second alarm coroutine while one runs.
        /// </summary>
        bool _vibrateAlarmRunning = false;
        Coroutine _vibrateAlarmCoroutine = null;

        public float TurnProgress
        {
            get
            {
                return _TurnSlider.value;
            }

            set
            {
                // Clamped, so values outside 0..1 pin to an end; 1.3 becomes 1.
                _TurnSlider.value = Mathf.Clamp01(value);
            }
        }

        /// <summary>
        /// The alarm coroutine and its flags are cleared only while the object is active in the
        /// hierarchy. The replay button returns to its remembered visibility.
        /// </summary>
        public void stopTurnAnimation(bool aResetToZero = false)
        {
            _bAbortTurnTimer = true;
            if (aResetToZero == true)
                TurnProgress = 0;

            if(gameObject.activeInHierarchy && _vibrateAlarmCoroutine != null)
            {
                StopCoroutine(_vibrateAlarmCoroutine);
                _vibrateAlarmCoroutine = null;
                _vibrateAlarmRunning = false;
            }
            _TurnArrow.SetActive(false);

            _replayButton.SetActive(_bReplayButtonVisible);
        }

        /// <summary>
        /// Because ReplayButtonVisible is set false here, not just the object, stopTurnAnimation
        /// restores it as hidden. When bResetSliderToZero is true the slider is set to 1. The
        /// incrementer gets 1, 0 and aDuration. Its condition lambda returns true only while
        /// progress is nonzero and no abort is flagged.
        /// </summary>
        public void startTurnAnimation(float aDuration, bool bShowArrow = false, bool bVibrate = false, bool bResetSliderToZero = true)
        {
            ReplayButtonVisible = false;

            _TurnArrow.SetActive(bShowArrow);
            _bAbortTurnTimer = false;
            if (bResetSliderToZero == true)
                TurnProgress = 1;
            SmoothIncrementer.Do((float a_Value) =>
            {
                TurnProgress = a_Value;

                // Starts the alarm once, when the value first reaches the threshold. For a linear
                // 20 s countdown, that is about 15 s in.
                if(bVibrate == true && a_Value <= VIBRATION_THRESHOLD && _vibrateAlarmRunning == false)
                {
                    _vibrateAlarmCoroutine = StartCoroutine(VibrateAlarm());
                }

            }, 1, 0, aDuration, () => { return (TurnProgress != 0 && !_bAbortTurnTimer); });
        }

        /// <summary>
        /// Vibrates and plays a sound once per second while progress is in (0, 0.25]. It ends when
        /// progress reaches 0 or rises above the threshold, as when a new turn sets it to 1.
        /// </summary>
        IEnumerator VibrateAlarm()
        {
            _vibrateAlarmRunning = true;
            
            while(TurnProgress <= VIBRATION_THRESHOLD && TurnProgress > 0)
            {
                SingletonBehaviour<Game>.Instance.Vibrate();
                PlaySound("player-turn");

                yield return new WaitForSeconds(1.0f);
            }

            _vibrateAlarmRunning = false;
        }

        public void PlaySound(string a_strKey)
        {
            SingletonBehaviour<Game>.Instance.PlaySound(a_strKey);
        }

        /// <summary>
        /// The XP and emoji skeletons are built and emptied up front, and the XP object hidden, so
        /// PlayXPAnimation and HideChat can use their AnimationState later.
        /// </summary>
        void Awake()
        {
            _xpSkeletonGraphic.Initialize(false);
            _xpSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
            _xpSkeletonGraphic.gameObject.SetActive(false);

            _emojiSkeletonGraphic.Initialize(false);
            _emojiSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
        }

        void Start()
        {
            _diceSkeletonGraphic.Initialize(false);
            for (int i = 0; i < Pawns.Count; i++)
            {
                // A per-iteration local is captured because the loop variable i is shared by all
                // closures. Capturing Pawns[i] would read the final i for every pawn.
                LudoPawnController pawn = Pawns[i];

                Pawns[i].OnClickCallback += delegate ()
                {
                    if (OnClickPawn != null)
                    {
                        OnClickPawn.Invoke(pawn);
                    }
                };
            }
        }

        [SerializeField]
        GameObject m_MainPanel;
        [SerializeField]
        DOTweenAnimation m_TransitionTween;
        bool _bShown = false;
        public bool IsShown { get { return _bShown; } }

        public void Show(bool bShowInvite, bool a_bShowSearching)
        {
            ShowInvite = bShowInvite;
            ShowSearching = a_bShowSearching;

            m_MainPanel.SetActive(true);
            // OnComplete is set on the existing tween before restarting it, so IsShown turns true
            // only when the transition finishes.
            m_TransitionTween.tween.OnComplete(() =>
            {
                _bShown = true;
            });

            m_TransitionTween.DORestart();

            _diceSkeletonGraphic.gameObject.SetActive(false);
            _diceImage.gameObject.SetActive(true);

            _TurnArrow.SetActive(false);

            ReplayButtonVisible = false;

            // A re-shown panel starts with no leftover dice results.
            ClearAvailableRollDice();
        }

        public void Hide()
        {
            // The panel is deactivated and IsShown cleared only once the backward play reaches its
            // start.
            m_TransitionTween.tween.OnRewind(() =>
            {
                m_MainPanel.SetActive(false);
                _bShown = false;
            });

            m_TransitionTween.DOPlayBackwards();
        }
    }
}
