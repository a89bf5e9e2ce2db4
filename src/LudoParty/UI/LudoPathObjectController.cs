using System.Collections.Generic;
using UnityEngine;

namespace GaltaRio.LudoParty.UI {
    /// <summary>
    /// One cell of the board: it sits on (or under) the cell's RectTransform and keeps the pawns
    /// standing on that cell. The pawns register themselves and spread out around the cell's
    /// anchoredPosition; two pawns are on the same cell when they report the same controller.
    /// </summary>
    public class LudoPathObjectController : MonoBehaviour {
        #region - Data -

        private List<LudoPawnController> _pawns = new List<LudoPawnController>();

        #endregion

        #region - Properties -

        /// <summary>
        /// The pawns on this cell, in the order they arrived. A pawn hidden inside a joint is not
        /// listed; its partner stands for both.
        /// </summary>
        public List<LudoPawnController> pawns {
            get => this._pawns;
        }

        #endregion

        #region - Public Methods -

        /// <summary>
        /// A pawn that is already on the cell is not added twice.
        /// </summary>
        public void addPawn(LudoPawnController aPawn) {
            if(!this._pawns.Contains(aPawn)) {
                this._pawns.Add(aPawn);
            }
        }

        /// <summary>
        /// Removing a pawn that is not on the cell does nothing.
        /// </summary>
        public void removePawn(LudoPawnController aPawn) {
            this._pawns.Remove(aPawn);
        }

        #endregion
    }
}
