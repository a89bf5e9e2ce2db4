/*
 * Drives one pawn on a UI Ludo board: it moves the pawn cell by cell along `path`, sends it back
 * to base with die and revive animations, and keeps each cell's shared pawn list
 * (`LudoPathObjectController`) in step with where the pawn stands. `currentPosition` indexes
 * `path`, and -1 means base. On the circular route, `circulatPointExtra` stands in for index
 * `LocationPathEnd - 1`, and passing `LocationPathEnd` wraps back to 0. A move takes the pawn off
 * its current cell first. It then runs timed steps with Spine animations and DOTween, and the last
 * step's `_moveFinished` adds the pawn to its new cell and lays out all pawns there. Joints pair
 * two pawns: one stays visible with joint UI, and the other is hidden and removed from its cell.
 * The same component also shows the dice the player can pick for this pawn and raises its canvas
 * while it animates.
 */
using System.Collections;
using DG.Tweening;
using Newtonsoft.Json;
using GaltaRio.BloomFestival;
using GaltaRio.Ludo;
using GaltaRio.Ludo.Gameplay;
using GaltaRio.LudoParty.Gameplay;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.EventArguments;
using GaltaRio.ToolBox.Common.Helpers;
using GaltaRio.ToolBox.Common.Utilities.Logger;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Spine.Unity;
using Spine;

namespace GaltaRio.LudoParty.UI {
    public class LudoPawnController : MonoBehaviour {
        #region - Data -

        public static int PAWN_SORTINGORGER_START = 110;
        public static int PAWN_SORTINGORGER_ADDITIONAL_CURRENT_TURN = 16;
        /// <summary>
        /// Canvas sorting order given while the pawn moves or shows its move-selection panel, so it
        /// draws above other pawns.
        /// </summary>
        public static int PAWN_SORTINGORGER_ANIMATED = 150;

        /// <summary>
        /// Seconds per step. It is also used as the Spine time scale divisor: 1 / 0.325 ≈ 3.08×
        /// speed for move, die and revive animations.
        /// </summary>
        private const float	MOVE_SPEED = 0.325f;
        private const float	DIE_SPEED = 0.325f;
        private const float	REVIVEE_SPEED = 0.325f;
        /// <summary>
        /// Spine animation names, all played on track 1 of the pawn skeleton.
        /// </summary>
        private const string ANIMATION_IDLE = "KingBlue_Idle";
        private const string ANIMATION_MOVE = "KingBlue_Move";
        private const string ANIMATION_DIE = "KingBlue_Die";
        private const string ANIMATION_REVIVEE = "KingBlue_Revive";
        private const float ANIMAION_DIE_LENGTH = 2.5f;
        private const float ANIMAION_REVIVEE_LENGTH = 2f;

	    /// <summary>
	    /// Route cells in walking order; `currentPosition` indexes this array.
	    /// </summary>
	    public RectTransform[] path;
	    /// <summary>
	    /// Extra cell drawn in place of index `LocationPathEnd - 1` while the pawn is on the
	    /// circular route.
	    /// </summary>
	    public RectTransform circulatPointExtra;
        /// <summary>
        /// Kept apart from `currentPosition`. This file only sets it to 0 at base and copies it in
        /// `BreakPawnJoint`; moves do not change it.
        /// </summary>
        private int _Position;
        private RectTransform _rect;
        public int index;
        /// <summary>
        /// Base position and scale, captured on first access of `rect` or in `Awake`;
        /// `goToStartPosition` and `_resetScale` restore them.
        /// </summary>
        private Vector2 initPosition;
        private Vector3 initScale;
        [SerializeField]
        private SkeletonGraphic _pawnSkeletonGraphic;
        [SerializeField]
        private SkeletonGraphic _xpSkeletonGraphic;
        [SerializeField]
        private SkeletonGraphic _hilightSkeletonGraphic;
        [SerializeField]
        private bool _localPlayer;
        private PlayerUI _player;
        [SerializeField]
        private GameObject _JointUI;
        /// <summary>
        /// Partner pawn of a joint; the link is set on both pawns by `CreatePawnJoint`.
        /// </summary>
        private LudoPawnController _pawnInJoint;

        [SerializeField]
        private GameObject m_MoveDice1;

        [SerializeField]
        private GameObject m_MoveDice2;

        [SerializeField]
        private GameObject m_MoveDice3;

        [SerializeField]
        private GameObject m_MoveDice4;

        [SerializeField]
        private GameObject m_MoveDice5;

        [SerializeField]
        private GameObject m_MoveDice6;

        [SerializeField]
        private GameObject m_MultipleMovesPanel;

        [SerializeField]
        private DOTweenAnimation m_MoveSelectionTransitionScale;

        private bool _MoveSelectionUIShown = false;

        // The callback of an animated move whose last step has not started yet; Hide runs it.
        private System.Action _moveOnFinish;

        private int _oldSortingOrder;

        #endregion

        /// <summary>
        /// Index into `path`; -1 means the pawn is at base and on no cell.
        /// </summary>
        int currentPosition = -1;

        public int Position {
            get => this._Position;
            set => this._Position = value;
        }

        public bool IsAtStart {
            get => this.currentPosition == -1;
        }

        /// <summary>
        /// True only on the last cell of `path`.
        /// </summary>
        public bool IsAtEnd {
            get => this.currentPosition == (this.path.Length - 1);
        }

        RectTransform rect {
            // `GetComponentInChildren` checks this GameObject first, so this is normally the
            // pawn's own `RectTransform`. The nested `this.rect` calls below reuse the cached
            // value and do not recurse.
            get {
                if(this._rect == null) {
                    this._rect = base.GetComponentInChildren<RectTransform>(true);
                    this.initPosition = this.rect.anchoredPosition;
                    this.initScale = this.rect.localScale;
                }
                return this._rect;
            }
        }

        #region - MonoBehaviour Implementation -

        /// <summary>
        /// Clears every Spine track and disables the XP and highlight graphics, so only the pawn
        /// skeleton shows until it is given an animation.
        /// </summary>
        void Awake() {
            this.initPosition = this.rect.anchoredPosition;
            this.initScale = this.rect.localScale;
            _pawnSkeletonGraphic.Initialize(false);
            _pawnSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
            _xpSkeletonGraphic.Initialize(false);
            _xpSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
            _xpSkeletonGraphic.enabled = false;
            _hilightSkeletonGraphic.Initialize(false);
            stopHighlightAnimation();
        }

        /// <summary>
        /// Empties the highlight tracks and disables the graphic; `Selectable = false` and
        /// `moveBySteps` both use this.
        /// </summary>
        public void stopHighlightAnimation() {
            _hilightSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
            _hilightSkeletonGraphic.enabled = false;
        }

        #endregion

        #region - Event Handling -

        public System.Action OnClickCallback { get; set; }

        public void OnClick() {
            if (OnClickCallback != null) {
                OnClickCallback();
            }
        }

        #endregion

        #region - Properties -

        public PlayerUI PlayerUI {
            get => this._player;
            set => this._player = value;
        }

        /// <summary>
        /// Reads the first child `Button`'s `interactable` state, or false when the pawn has no
        /// button.
        /// </summary>
        public bool Selectable {
            get {
                Button buttonPawn = this.GetComponentInChildren<Button>(true);
                if(buttonPawn != null) {
                    return buttonPawn.interactable;
                } else {
                    return false;
                }
            }
            // Besides the button, true loops the highlight on track 1. False stops the highlight
            // and returns the pawn to idle at normal speed.
            set {
                Button buttonPawn = this.GetComponentInChildren<Button>(true);
                if(buttonPawn != null) {
                    buttonPawn.interactable = value;
                }
                
                if(value) {
                    _hilightSkeletonGraphic.enabled = true;
                    _hilightSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true);
                } else {
                    stopHighlightAnimation();
                    _pawnSkeletonGraphic.AnimationState.TimeScale = 1f;
                    _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_IDLE, true);
                }
            }
        }

        #endregion

        #region - Public Methods -

        /// <summary>
        /// Plays the XP effect once; its `Complete` handler clears and disables the graphic again.
        /// </summary>
        public void PlayXPAnimation(bool bPlaySound = true) {
            if(bPlaySound)
                PlaySound("get-xp");
            
            _xpSkeletonGraphic.enabled = true;
            _xpSkeletonGraphic.AnimationState.SetAnimation(1, "animation", false).Complete +=
            (trackEntry) => {
                _xpSkeletonGraphic.AnimationState.SetEmptyAnimations(0);
                _xpSkeletonGraphic.enabled = false;
            };
        }

        /// <summary>
        /// Sends the pawn to base. Animated, it runs die, then snaps to base, then revive, then
        /// idle, and `aOnFinish` fires only after both animations complete. Unanimated, it snaps to
        /// base and calls `aOnFinish` at once.
        /// </summary>
        public void goToStartPosition(bool bAnimated, System.Action aOnFinish = null) {
            // The pawn skeleton may not be initialised yet when this is called before `Awake`.
            if(_pawnSkeletonGraphic.AnimationState == null)
                _pawnSkeletonGraphic.Initialize(false);
            
            // This must run before `currentPosition` is reset, because
            // `getCurrentLudoPathObjectController` finds the cell from it. The cell's remaining
            // pawns are laid out again without this one.
            if(this.currentPosition != -1) {
                LudoPathObjectController lppc = this.getCurrentLudoPathObjectController();
                lppc.removePawn(this);
                this._repositionPawns(lppc);
            }

            this._resetScale();
            this.currentPosition = -1;
            this.Position = 0;

            if(bAnimated) {
                PlaySound("character-die");
                PlaySound("character-kill");
                _pawnSkeletonGraphic.AnimationState.TimeScale = 1/MOVE_SPEED;
                _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_DIE, false).Complete +=
                    (trackEntry) => {
                        // A joint is broken only after the die animation. The hidden partner is
                        // revived at base with its own revive animation, and this pawn drops the
                        // link without moving.
                        if(IsJoinedPawn) {
                            this._pawnInJoint.ResetPawnJoint(true, true);
                            this.ResetPawnJoint(false, false);
                        }

                        rect.anchoredPosition = initPosition;
                        _pawnSkeletonGraphic.AnimationState.TimeScale = 1/MOVE_SPEED;
                        _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_REVIVEE, false).Complete +=
                            (trackEntryRevivee) => {
                                _pawnSkeletonGraphic.AnimationState.TimeScale = 1f;
                                _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_IDLE, true);
                                if(aOnFinish != null)
                                    aOnFinish();
                        };
                };
            } else {
                if(IsJoinedPawn) {
                    this._pawnInJoint.ResetPawnJoint(true, true);
                    this.ResetPawnJoint(false, false);
                }

                rect.anchoredPosition = initPosition;
                _pawnSkeletonGraphic.AnimationState.TimeScale = 1f;
                _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_IDLE, true);
                if(aOnFinish != null)
                    aOnFinish();
            }
        }

        /// <summary>
        /// Looks in the extra cell's pawn list first, since that cell is not in `path`. Otherwise
        /// it returns the `path` cell at `currentPosition` without checking membership, or null at
        /// base.
        /// </summary>
        public LudoPathObjectController getCurrentLudoPathObjectController() {
            LudoPathObjectController lppc = this.circulatPointExtra.GetComponentInChildren<LudoPathObjectController>(
                true);
            foreach(LudoPawnController lpc in lppc.pawns) {
                if(lpc == this) {
                    return lppc;
                }
            }

            if(this.currentPosition >= 0) {
                return this.path[this.currentPosition].GetComponentInChildren<LudoPathObjectController>(true);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Walks `steps` cells ahead from the current cell and stops at the first cell holding a
        /// joined pawn. That cell is returned only when `aIsJointMoving` is set, it is the final
        /// step, and the joined pawn belongs to another player; any other joined pawn on the way
        /// gives null. With no joined pawn on the route, the destination cell is returned. Example:
        /// at cell 10 with `steps` 3, cells 11, 12 and 13 are checked and cell 13 is returned.
        /// </summary>
        public LudoPathObjectController isBlockedByJointToken(int steps, bool bCircular, bool aIsJointMoving) {
            int stepPosition = this.currentPosition;

            if(stepPosition >= 0) {
                LudoPathObjectController lppc = this.getCurrentLudoPathObjectController();
                // If the current token is on the circular point first array index will be 0, which actually indicates the first cell of the circuit. So, we need to check if we are in circuit.
                if(lppc == this.circulatPointExtra.GetComponentInChildren<LudoPathObjectController>(true)) {
                    bCircular = true;
                }
            }

            // An off-circuit move that would pass the last cell returns the current cell rather
            // than a destination.
            if(!bCircular && (stepPosition + steps) >= path.Length) {
                return this.path[stepPosition].GetComponentInChildren<LudoPathObjectController>(true);
            }

            for(int index = 0; index < steps; index++) {
                stepPosition++;
                Vector2 positionStart = Vector2.zero;

                // Passing `LocationPathEnd` on the circuit wraps the index to 0, mirroring
                // `moveBySteps`.
                if(bCircular && stepPosition == Constants.LocationPathEnd) {
                    stepPosition = 0;
                    positionStart = this.circulatPointExtra.anchoredPosition;
                } else {
                    positionStart = (stepPosition < 1) ? this.initPosition : this.path[stepPosition - 1].anchoredPosition;
                }

                Vector2 positionTo = Vector2.zero;

                if(bCircular && stepPosition == Constants.LocationPathEnd - 1) {
                    positionTo = this.circulatPointExtra.anchoredPosition;
                } else {
                    positionTo = this.path[stepPosition].anchoredPosition;
                }
                // The cell at LocationPathEnd - 1 of the circuit is the extra cell, as in moveBySteps.
                LudoPathObjectController lppc = (bCircular && stepPosition == Constants.LocationPathEnd - 1 ? this.circulatPointExtra : this.path[stepPosition]).GetComponentInChildren<LudoPathObjectController>(true);

                for(int pawnIndex = 0; pawnIndex < lppc.pawns.Count; pawnIndex++) {
                    if(lppc.pawns[pawnIndex].IsJoinedPawn) {
                        // Only this case makes a joint an obstacle; a joint of the same player, or
                        // one met before the last step, gives null.
                        if(aIsJointMoving && index == steps - 1 && this.PlayerUI.LinkedPlayer.Id != lppc.pawns[pawnIndex].PlayerUI.LinkedPlayer.Id) {
                            return lppc;
                        } else {
                            return null;
                        }
                    }
                }
            }

            return (bCircular && stepPosition == Constants.LocationPathEnd - 1 ? this.circulatPointExtra : this.path[stepPosition]).GetComponentInChildren<LudoPathObjectController>(true);
        }

        /// <summary>
        /// Moves the pawn `steps` cells. It leaves its current cell first, then either schedules
        /// one timed step per cell or jumps straight to the destination. An off-circuit move past
        /// the last cell logs an error and returns before anything changes, without calling
        /// `aOnFinish`. With `steps` 0, nothing after the sorting-order change runs, including
        /// `aOnFinish`.
        /// </summary>
        public void moveBySteps(int steps, bool bAnimated, bool bCircular, System.Action aOnFinish = null) {
            stopHighlightAnimation();
            if(currentPosition >= 0) {
                LudoPathObjectController lppc = this.getCurrentLudoPathObjectController();
                // If the current token is on the circular point first array index will be 0, which actually indicates the first cell of the circuit. So, we need to check if we are in circuit.
                if(lppc == this.circulatPointExtra.GetComponentInChildren<LudoPathObjectController>(true)) {
                    bCircular = true;
                }

                if(!bCircular && (currentPosition + steps) >= path.Length) {
                    GaltaRio.ToolBox.Common.Utilities.Logger.Log.Error("Pawn : moveBySteps Invalid move");
                    return;
                }
                lppc.removePawn(this);
                this._repositionPawns(lppc);
            }
            
            this._resetScale();

            // Moving pawns are drawn last and at `PAWN_SORTINGORGER_ANIMATED`, so they pass over
            // pawns on other cells.
            rect.SetAsLastSibling();
            transform.GetComponent<Canvas>().sortingOrder = LudoPawnController.PAWN_SORTINGORGER_ANIMATED;

            if(bAnimated) {
                // Kept so that `Hide` can still run the callback if the pawn is deactivated before
                // the last step starts.
                if(steps > 0)
                    _moveOnFinish = aOnFinish;
                // `currentPosition` reaches the destination inside this loop, before any coroutine
                // runs. Example: `steps` 3 gives delays of 0, 0.325 and 0.65 s, and only the third
                // step adds the pawn to its cell and runs `aOnFinish`.
                for(int index = 0; index < steps; index++) {
                    currentPosition++;

                    Vector2 positionFrom = Vector2.zero;
                    
                    // On the circuit, reaching `LocationPathEnd` wraps to index 0, and that step
                    // starts from the extra cell.
                    if(bCircular && currentPosition == Constants.LocationPathEnd) {
                        currentPosition = 0;
                        positionFrom = this.circulatPointExtra.anchoredPosition;
                    } else {
                        positionFrom = (currentPosition < 1) ? this.initPosition : this.path[currentPosition - 1].anchoredPosition;
                    }
                    

                    Vector2 positionTo = Vector2.zero;
                    // On the circuit, index `LocationPathEnd - 1` is drawn at the extra cell, and
                    // `_moveFinished` adds the pawn to that cell instead of `path`.
                    if(bCircular && currentPosition == Constants.LocationPathEnd - 1) {
                        positionTo = this.circulatPointExtra.anchoredPosition;
                    } else {
                        positionTo = this.path[currentPosition].anchoredPosition;   
                    }
                    

                    StartCoroutine(this._moveToPosition(index * LudoPawnController.MOVE_SPEED, positionFrom, positionTo, LudoPawnController.MOVE_SPEED, true,
                        true, (index == steps - 1), aOnFinish, bCircular && currentPosition == Constants.LocationPathEnd - 1));
                }
            } else {
                if(steps != 0) {
                    currentPosition += steps;

                    Vector2 positionFrom = Vector2.zero;
                    // A jump past the circuit's end wraps round to its start.
                    if(bCircular && currentPosition >= Constants.LocationPathEnd) {
                        currentPosition -= Constants.LocationPathEnd;
                        positionFrom = this.circulatPointExtra.anchoredPosition;
                    } else {
                        positionFrom = (currentPosition < 1) ? this.initPosition : this.path[currentPosition - 1].anchoredPosition;
                    }
                    

                    Vector2 positionTo = Vector2.zero;
                    if(bCircular && currentPosition == Constants.LocationPathEnd - 1) {
                        positionTo = this.circulatPointExtra.anchoredPosition;
                    } else {
                        positionTo = this.path[currentPosition].anchoredPosition;   
                    }
                    

                    // Passes `bAnimated`, which is false on this branch, so the pawn snaps to
                    // `aTo` and finishes at once.
                    this._moveToPosition(positionFrom, positionTo,
                        0f, bAnimated, false, true, aOnFinish, bCircular && currentPosition == Constants.LocationPathEnd - 1);
                }
            }
        }

        /// <summary>
        /// Coroutine form of a step: waits `aDelay` seconds, then runs the step. Coroutines stop
        /// when the GameObject is deactivated, which is what `Hide` covers.
        /// </summary>
        private IEnumerator _moveToPosition(float aDelay, Vector2 aFrom, Vector2 aTo, float aTime, bool aAnimated, bool aPlaySound,
            bool aCallMoveFinish, System.Action aOnFinish, bool aOnExtraCell) {
            yield return new WaitForSeconds(aDelay);
            this._moveToPosition(aFrom, aTo, aTime, aAnimated, aPlaySound, aCallMoveFinish, aOnFinish, aOnExtraCell);
        }

        private void _moveToPosition(Vector2 aFrom, Vector2 aTo, float aTime, bool aAnimated, bool aPlaySound,
            bool aCallMoveFinish, System.Action aOnFinish, bool aOnExtraCell) {
            // The last step has now started, so `Hide` must no longer run the callback; the
            // tween's `onComplete` runs it instead.
            if(aCallMoveFinish)
                _moveOnFinish = null;

            if(aAnimated) {
                rect.anchoredPosition = aFrom;
                // Plays the move animation fast enough that one loop fits one step.
                _pawnSkeletonGraphic.AnimationState.TimeScale = 1/aTime;
                _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_MOVE, true);
                
                PlaySound("character-move");

                Sequence s = DOTween.Sequence();
                // The slide lasts half of `aTime`, so with `MOVE_SPEED` the pawn reaches each cell
                // about 0.16 s into its 0.325 s slot.
                s.Append(transform.DOLocalMove(aTo, aTime/2, false)).SetEase(Ease.Linear);
                // Only the final step settles the pawn on its cell and runs the caller's callback.
                s.onComplete = () => {
                    if(aCallMoveFinish) {
                        this._moveFinished(aOnExtraCell);
                        if(aOnFinish != null)
                            aOnFinish();
                    }
                };
                s.Play();
            } else {
                rect.anchoredPosition = aTo;
                if(aCallMoveFinish) {
                    this._moveFinished(aOnExtraCell);
                    if(aOnFinish != null)
                        aOnFinish();
                }
            }
        }

        /// <summary>
        /// Returns the pawn to idle and adds it to its destination cell: the extra cell when
        /// `aOnExtraCell` is set, otherwise `path[currentPosition]`. It then lays out that cell. At
        /// base, the pawn joins no cell, and the fallback layout is used.
        /// </summary>
        private void _moveFinished(bool aOnExtraCell) {
            _pawnSkeletonGraphic.AnimationState.TimeScale = 1f;
            _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_IDLE, true);

            LudoPathObjectController lppc = null;
            if(this.currentPosition >= 0) {
                lppc = aOnExtraCell ? this.circulatPointExtra.GetComponentInChildren<LudoPathObjectController>(true) : this.path[this.currentPosition].GetComponentInChildren<LudoPathObjectController>(true);
                lppc.addPawn(this);
            }

            if(lppc == null) {
                this._repositionPawns();
            } else {
                this._repositionPawns(lppc);
            }
        }

        /// <summary>
        /// Rotate Pawn position on Ludo board cell.  
        /// </summary>
        /// <param name="pointToRotate">Point to rotate.</param>
        /// <param name="centerPoint">Center point.</param>
        /// <param name="angleInDegrees">Angle in degrees.</param>
        /// <returns>Calculated position.</returns>
        private static Vector2 RotatePoint(Vector2 pointToRotate, Vector2 centerPoint, double angleInDegrees) {
            double angleInRadians = angleInDegrees * (System.Math.PI / 180);
            double cosTheta = System.Math.Cos(angleInRadians);
            double sinTheta = System.Math.Sin(angleInRadians);
            return new Vector2 {
                x =
                (int)(cosTheta * (pointToRotate.x - centerPoint.x) -
                sinTheta * (pointToRotate.y - centerPoint.y) + centerPoint.x),
                y =
                (int)(sinTheta * (pointToRotate.x - centerPoint.x) +
                cosTheta * (pointToRotate.y - centerPoint.y) + centerPoint.y)
            };
        }

        /// <summary>
        /// Spreads a cell's pawns in a ring and shrinks them as the count grows, using scale 1.05 −
        /// 0.1 × count and offset −20 / count. Example: 2 pawns give scale 0.85 and offset (−10,
        /// −10), rotated by 180° and 360° (integer 360 / 2). One pawn gives scale 0.95 and no
        /// offset, so it sits at the cell centre.
        /// </summary>
        private void _repositionPawns(LudoPathObjectController aPathController) {
            int len = aPathController.pawns.Count;
            Vector2 centeroffset = new Vector2(0,0);

            float scl = 1f - (0.1f * len) + 0.05f;
            if (len > 1)
            {
                centeroffset = new Vector2(-(20f/len),-(20f/len));
            }
            
            for(int index = 0; index < len; index++) {
                RectTransform rt = aPathController.pawns[index].GetComponentInChildren<RectTransform>(true);
                // `360 / len` is integer division, so with 7 pawns the step is 51° rather than
                // 51.43°.
                float deg = (index+1) * (360/len);
                aPathController.pawns[index].GetComponentInChildren<RectTransform>(true).anchoredPosition =
                        LudoPawnController.RotatePoint(aPathController.GetComponentInChildren<RectTransform>(true).anchoredPosition + centeroffset, 
                        aPathController.GetComponentInChildren<RectTransform>(true).anchoredPosition, deg);
                aPathController.pawns[index].GetComponentInChildren<RectTransform>(true).localScale =
                        new Vector2(this.initScale.x * scl, this.initScale.y * scl);
                // Each pawn goes to the end of its sibling list in cell order, so later pawns in
                // the list draw on top.
                aPathController.pawns[index].GetComponentInChildren<RectTransform>(true).SetAsLastSibling();
            }
        }

        /// <summary>
        /// Lays out the pawn's current cell, if it has one, and also the extra cell unless that is
        /// the same cell.
        /// </summary>
        private void _repositionPawns() {
            // A pawn sent back to base during its move (its seat left) is on no cell.
            LudoPathObjectController lppc = this.getCurrentLudoPathObjectController();
            if(lppc != null)
                this._repositionPawns(lppc);

            LudoPathObjectController lppcExtra = this.circulatPointExtra.GetComponentInChildren<LudoPathObjectController>(true);
            if(lppc != lppcExtra) {
                this._repositionPawns(lppcExtra);
            }
        }

        /// <summary>
        /// Undoes the shrink applied by `_repositionPawns`.
        /// </summary>
        private void _resetScale() => this.rect.localScale = this.initScale;

        private void _updatePosition(Vector2 pos) => this.rect.anchoredPosition = pos;

        /// <summary>
        /// Reactivates the pawn and restarts the idle loop at normal speed; `ResetPawnJoint` calls
        /// this for both joint pawns.
        /// </summary>
        public void Show() {
            this.gameObject.SetActive(true);
            _pawnSkeletonGraphic.AnimationState.TimeScale = 1f;
            _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_IDLE, true);
        }

        public void Hide() {
            this.gameObject.SetActive(false);
            // Hiding stops the steps of a move under way (its seat left), but the board's queue
            // still waits for the move's callback.
            if(_moveOnFinish != null) {
                System.Action onFinish = _moveOnFinish;
                _moveOnFinish = null;
                onFinish();
            }
        }

        #endregion

        #region - Pawn Joints -

        public LudoPawnController PawnInJoint {
            get => this._pawnInJoint;
            set => this._pawnInJoint = value;
        }

        /// <summary>
        /// True while a partner is linked; both pawns of a joint report true.
        /// </summary>
        public bool IsJoinedPawn {
            get => this._pawnInJoint != null;
        }

        /// <summary>
        /// Hides the joint UI, clears only this pawn's link and shows the pawn. With
        /// `bResetToStart`, it puts the pawn at base, optionally playing revive without any
        /// callback. It does not touch any cell's pawn list.
        /// </summary>
        public void ResetPawnJoint(bool bResetToStart = false, bool bAnimatedReset = false) {
            this._JointUI.SetActive(false);
            this.PawnInJoint = null;
            this.Show();

            if(bResetToStart) {
                currentPosition = -1;
                this.Position = 0;
                if(bAnimatedReset) {
                    rect.anchoredPosition = initPosition;
                    _pawnSkeletonGraphic.AnimationState.TimeScale = 1/MOVE_SPEED;
                    _pawnSkeletonGraphic.AnimationState.SetAnimation(1, ANIMATION_REVIVEE, false);
                } else {
                    rect.anchoredPosition = initPosition;
                }
            }
        }

        /// <summary>
        /// Refuses when either pawn is already joined. `aPawn` is taken off its cell and hidden,
        /// and this pawn shows the joint UI. Both pawns link to each other, and the remaining pawns
        /// on `aPawn`'s cell are laid out again. Hiding `aPawn` also runs its pending move
        /// callback, if any.
        /// </summary>
        public bool CreatePawnJoint(LudoPawnController aPawn) {
            if(this.PawnInJoint != null || aPawn.PawnInJoint != null) { return false; }

            this._JointUI.SetActive(true);
            this.PawnInJoint = aPawn;
            LudoPathObjectController lppc = aPawn.getCurrentLudoPathObjectController();
            lppc.removePawn(aPawn);

            aPawn.PawnInJoint = this;
            aPawn.Hide();

            this._repositionPawns(lppc);
            return true;
        }

        /// <summary>
        /// Needs both pawns linked. It adds `aPawn` to this pawn's `path` cell and gives it the
        /// same `currentPosition` and `Position`. Both pawns are then unlinked and shown, and the
        /// cell is laid out again.
        /// </summary>
        public bool BreakPawnJoint(LudoPawnController aPawn) {
            if(this.PawnInJoint == null || aPawn.PawnInJoint == null) { return false; }

            this.ResetPawnJoint(false, false);
            this.path[this.currentPosition].GetComponentInChildren<LudoPathObjectController>(true).addPawn(aPawn);
            aPawn.currentPosition = this.currentPosition;
            aPawn.Position = this.Position;
            aPawn.ResetPawnJoint(false, false);
            this._repositionPawns();
            return true;
        }

        #endregion


        #region - Selecting Dice to move by tapping -

        public System.Action<int> OnSelectDiceForMoveCallback { get; set; }

        public void OnSelectDice(int a_iIndex) {
            if (OnSelectDiceForMoveCallback != null) {
                OnSelectDiceForMoveCallback(a_iIndex);
            }
        }

        /// <summary>
        /// Hides all six dice slots, then fills them in roll order.
        /// </summary>
        public void SetupAvailableMoves(int[] a_Rolls) {
            m_MoveDice1.SetActive(false);
            m_MoveDice2.SetActive(false);
            m_MoveDice3.SetActive(false);
            m_MoveDice4.SetActive(false);
            m_MoveDice5.SetActive(false);
            m_MoveDice6.SetActive(false);

            for (int i = 0; i < a_Rolls.Length; i++) {
                AddAvailableRollDice(a_Rolls[i]);
            }
        }

        /// <summary>
        /// Converts a die value of 1–6 to a `DiceSprite` index of 0–5 and shows it in the first
        /// inactive slot. With all six slots active, slot six is overwritten.
        /// </summary>
        public void AddAvailableRollDice(int a_iValue) {

            a_iValue--;

            if (!m_MoveDice1.activeSelf) {
                m_MoveDice1.GetComponent<Image>().overrideSprite =
                    SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                m_MoveDice1.SetActive(true);
            } else if (!m_MoveDice2.activeSelf) {
                m_MoveDice2.GetComponent<Image>().overrideSprite =
                    SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                m_MoveDice2.SetActive(true);
            } else if (!m_MoveDice3.activeSelf) {
                m_MoveDice3.GetComponent<Image>().overrideSprite =
                    SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                m_MoveDice3.SetActive(true);
            } else if (!m_MoveDice4.activeSelf) {
                m_MoveDice4.GetComponent<Image>().overrideSprite =
                    SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                m_MoveDice4.SetActive(true);
            } else if (!m_MoveDice5.activeSelf) {
                m_MoveDice5.GetComponent<Image>().overrideSprite =
                    SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                m_MoveDice5.SetActive(true);
            } else {
                m_MoveDice6.GetComponent<Image>().overrideSprite =
                    SingletonBehaviour<UIController>.Instance.InGameUI.DiceSprite[a_iValue];
                m_MoveDice6.SetActive(true);
            }
        }

        public bool IsMoveSelectionUIShown {
            get {
                return _MoveSelectionUIShown;
            }
        }

        /// <summary>
        /// Opens the move-selection panel and the shared input blocker and raises the pawn's canvas
        /// after saving its sorting order. A pawn in the right half of the viewport gets the panel
        /// mirrored on x (scale −1.3) instead of +1.3.
        /// </summary>
        public void ShowMoveSelectionUI() {

            this.m_MultipleMovesPanel.SetActive(true);
            SingletonBehaviour<UIController>.Instance.InGameUI.MoveSelectionInputBlocker.SetActive(true);

            // save the current sorting order of pawn object.
            _oldSortingOrder = gameObject.GetComponent<Canvas>().sortingOrder;

            // set the current sorting order to above everything else
            gameObject.GetComponent<Canvas>().sortingOrder = LudoPawnController.PAWN_SORTINGORGER_ANIMATED;

            if (Camera.main.WorldToViewportPoint(gameObject.transform.position).x <= 0.5f) {
                m_MultipleMovesPanel.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.25f);
            } else {
                m_MultipleMovesPanel.transform.DOScale(new Vector3(-1.3f, 1.3f, 1.3f), 0.25f);
            }
            this._MoveSelectionUIShown = true;
        }

        /// <summary>
        /// Shrinks the panel to zero over 0.25 s. Only after that does it restore the saved sorting
        /// order, clear the shown flag and hide the panel and blocker, so `IsMoveSelectionUIShown`
        /// stays true during the tween.
        /// </summary>
        public void HideMoveSelectionUI() {
            
            m_MultipleMovesPanel.transform.DOScale(Vector3.zero, 0.25f).OnComplete(() => {
                // restore the old sorting order
                gameObject.GetComponentInChildren<Canvas>(true).sortingOrder = _oldSortingOrder;

                this._MoveSelectionUIShown = false;
                this.m_MultipleMovesPanel.SetActive(false);
                SingletonBehaviour<UIController>.Instance.InGameUI.MoveSelectionInputBlocker.SetActive(false);
            });
        }

        #endregion

        #region - Sounds -

        /// <summary>
        /// Plays a sound key through the `Game` singleton, always passing false as the second
        /// argument.
        /// </summary>
        public void PlaySound(string a_strKey) {
            SingletonBehaviour<Game>.Instance.PlaySound(a_strKey, false);
        }

        #endregion
    }
}
