/*
 * Animates one slot-machine reel as two identical stacked content panels that scroll downward and
 * leapfrog each other, so the strip appears endless. PrepareSlots fills both panels with pooled
 * SlotItem objects and then shuffles both into the same order. The entries are a no-win entry, a
 * range of chip amounts and the catalog items of class lucky_spin. Simulate resets the reel and
 * starts scrolling in FixedUpdate. setTargetSlotID followed by SimulateEnd makes the reel
 * decelerate and snap the chosen entry to the centre of the parent panel, then clears IsRunning,
 * which callers poll.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityPooler;
using PlayFab.ClientModels;
using InfinityEngine.Localization;

namespace GaltaRio.LudoParty.UI
{
	/// <summary>
	/// One entry on a reel. ID holds the identifier that setTargetSlotID searches for, and either
	/// Text or OnlyText is shown.
	/// </summary>
	[SerializeField]
	internal class SlotItem : MonoBehaviour
	{
		[SerializeField] public Text ID;
        [SerializeField] public ImageLoadingUI Image ;
        [SerializeField] public TextMeshProUGUI Text;
        [SerializeField] public TextMeshProUGUI OnlyText;
	}

	public class SlotMachineScroller : MonoBehaviour
	{
		/// <summary>
		/// The target speed restored on each reset, measured in local units moved per FixedUpdate
		/// step.
		/// </summary>
		[SerializeField] private float m_fInitialScrollSpeed;
		private float m_currentScrollSpeed;
		private float m_ScrollSpeed;
		/// <summary>
		/// Speed floor for the first deceleration phase. Snapping can begin only once the displayed
		/// speed is at or below this value.
		/// </summary>
		private const float MIN_SCROLL_SPEED = 20f;
		/// <summary>
		/// Speed floor for the snap phase.
		/// </summary>
		private const float MIN_SCROLL_SPEED_SANP = 15f;

		[SerializeField] private GameObject contentPanelUpper;
		[SerializeField] private Transform contentPanelUpperTR;
		[SerializeField] private GameObject contentPanel;
		[SerializeField] private Transform contentPanelTR;
		[SerializeField] private SlotItem m_SlotItem;

		private List<SlotItem> m_slotItemList = new List<SlotItem>();

		private GameObject currentContentPanel;
		[SerializeField] private GameObject parentPanel;

		private Vector3 m_v3LoacalPos;
		private Vector3 m_v3LoacalUpperPos;

		private RectTransform m_rtParent;
		private float m_fYStartPos;
		private bool m_bSlotItemPoolCreated;

		private bool m_bIsRunning;

		[SerializeField] private GameObject m_Target;
		[SerializeField] private GameObject m_TargetUpper;

		private GameObject m_SnapTarget;
		private GameObject m_SnapTargetContentPanel;

		private bool SnapMode = false;
		private bool m_bStop = false;
		public float m_fSpeedDecrementer;
		public float m_iSpeedDecrementerMultiplier = 1;
        private bool m_bPreparingSlots = false;

		/// <summary>
		/// Finds the result entry by comparing each child Text with a_ID, and makes that Text's
		/// parent object the target. Both panels are searched because the reel may stop on either
		/// copy. If no text matches, the previous target is kept.
		/// </summary>
		public void setTargetSlotID(string a_ID)
		{
			Text[] arrayOfText = contentPanel.GetComponentsInChildren<Text>();
			foreach (Text t in arrayOfText) {
				if (string.Equals(t.text, a_ID)) {
                    m_Target = t.transform.parent.gameObject;
					break;
				}
			}

            Text[] arrayOfTextUpper = contentPanelUpper.GetComponentsInChildren<Text>();
            foreach (Text t in arrayOfTextUpper) {
                if (string.Equals(t.text, a_ID)) {
                    m_TargetUpper = t.transform.parent.gameObject;
                }
            }
		}

		// Use this for initialization
		void Awake()
		{
            // Records the starting positions that _reset restores. Also records the parent rect
            // and the lower panel's starting anchored Y, which FixedUpdate uses to detect when a
            // panel has scrolled a full parent height.
            m_v3LoacalPos = contentPanelTR.localPosition;
			m_v3LoacalUpperPos = contentPanelUpperTR.localPosition;

            m_rtParent = (RectTransform)parentPanel.transform;
            m_fYStartPos = ((RectTransform)contentPanel.transform).anchoredPosition.y;

			currentContentPanel = contentPanel;

			// The pool is created once per component; PrepareSlots checks the same flag.
			if (m_bSlotItemPoolCreated == false)
			{
                PrepareSlotItemPool();
			}
		}

        private void Start()
        {
            StartCoroutine(_reset());
        }

        private void PrepareSlotItemPool()
        {
			// Pre-creates ten copies of the template item. The template itself is then hidden so
			// that only pooled copies appear on the reels.
			GameObjectPool.PopulatePool(m_SlotItem.gameObject, 10);
			m_bSlotItemPoolCreated = true;
			m_SlotItem.gameObject.SetActive(false);
		}

		public bool IsRunning
		{
			get
			{
				return m_bIsRunning;
			}
			private set
			{
				m_bIsRunning = value;
			}
		}

		/// <summary>
		/// reset and _startRunning are both coroutines. The reset applies at the first frame end
		/// and clears IsRunning, while IsRunning is set only after the second. This ordering keeps
		/// the reel from starting at stale positions and from being stopped again by the pending
		/// reset.
		/// </summary>
		public void Simulate()
		{
            reset();
            StartCoroutine(_startRunning());
        }

        private IEnumerator _startRunning()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            IsRunning = true;
        }

		public void SimulateEnd()
		{
			m_bStop = true;
		}

		private void DecreaseSpeed()
		{
			m_ScrollSpeed = m_ScrollSpeed - (m_fSpeedDecrementer * m_iSpeedDecrementerMultiplier);
            m_iSpeedDecrementerMultiplier++;

			if (m_ScrollSpeed <= 3f)
				m_ScrollSpeed = 3f;

			if (m_ScrollSpeed <= 3f)
				CancelInvoke("DecreaseSpeed");

            t = 0.0f;
		}

		public void reset()
		{
            StartCoroutine(_reset());
		}

        /// <summary>
        /// Returns both panels to their Awake positions and makes the lower panel the one watched
        /// for wrapping. It restores the initial target speed with the displayed speed at zero, and
        /// clears the stop, snap and lerp state.
        /// </summary>
        private IEnumerator _reset()
        {
            yield return new WaitForEndOfFrame();
            contentPanelTR.localPosition = m_v3LoacalPos;
            contentPanelUpperTR.localPosition = m_v3LoacalUpperPos;

            currentContentPanel = contentPanel;

            m_ScrollSpeed = m_fInitialScrollSpeed;
            m_currentScrollSpeed = 0;

            m_iSpeedDecrementerMultiplier = 1;
            m_bStop = false;
            SnapMode = false;
            IsRunning = false;

            t = 0.0f;
        }

        private bool m_bSlotsPrepared = false;

        /// <summary>
        /// m_bPreparingSlots makes a reentrant call return at once. Items are created only on the
        /// first completed call, but every call reshuffles.
        /// </summary>
        public void PrepareSlots()
        {
            if(m_bPreparingSlots == true)
            {
                return;
            }

            m_bPreparingSlots = true;

            if(m_bSlotsPrepared == false)
            {
                if(m_bSlotItemPoolCreated == false)
                {
                    PrepareSlotItemPool();
                }

                foreach (SlotItem aItem in m_slotItemList)
                {
                    aItem.transform.SetParent(null, false);
                    aItem.gameObject.SetActive(false);
                    GameObjectPool.Release(aItem.gameObject);
                }

                // The entry with ID "0" shows only the localized bad-luck text, with literal "\n"
                // sequences turned into line breaks.
                _addSlotItem("0", string.Empty, string.Empty, ISILocalization.GetValueOf("bad_luck").Replace("\\n", "\n"));

                long end = GameConfig.Config.SlotsData.ChipsEnd;
                long start = GameConfig.Config.SlotsData.ChipsStart;
                long step = GameConfig.Config.SlotsData.ChipsStep;

                int iconCount = GameConfig.Config.SlotsData.ChipsIcons.Count;
                int iconIdx = 0;
                // Number of chip entries that share each icon. With start 100, end 1000, step 100
                // and 3 icons, this is (900/100)/3 = 3. Amounts 100–300 then use icon 0, 400–600
                // use icon 1, and 700–1000 use icon 2, because the index check holds the last icon
                // for the remainder.
                int iconInterval = (int)((end - start)/step)/ iconCount;
                int intervalCounter = 0;

                // The range is inclusive, so start 100, end 1000 and step 100 give 10 chip
                // entries. Each is labelled with its digit-grouped amount prefixed by "+".
                for (long i = start; i <= end; i = i + step)
                {
                    _addSlotItem(i.ToString(),
                                 GameConfig.Config.SlotsData.ChipsIcons[iconIdx],
                                 "+" + MiscUtility.DigitGroup3(i.ToString()),
                                 string.Empty);

                    intervalCounter++;
                    if(intervalCounter % iconInterval == 0 &&
                       iconIdx < GameConfig.Config.SlotsData.ChipsIcons.Count-1)
                    {
                        iconIdx++;
                    }
                }
                
                // Catalog items of class lucky_spin use the catalog image and display name, and
                // their catalog item ID serves as the entry ID.
                foreach(CatalogItem aItem in IAPManager.Catalog)
                {
                    if (string.Equals(aItem.ItemClass, "lucky_spin"))
                    {
                        _addSlotItem(aItem.ItemId,
                                     aItem.ItemImageUrl,
                                     aItem.DisplayName);
                    }
                }

                m_bSlotsPrepared = true;
			}

			// Each position i is moved to a random sibling index, and the upper panel gets the
			// same move with the same index. Both panels start in the same order, so they stay
			// identical after shuffling, and the strip looks continuous where one panel joins the
			// other.
			int childCount = contentPanelTR.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform aItem = contentPanelTR.GetChild(i);
                int iIndex = Random.Range(0, childCount);
                if (aItem != null)
                {
                    aItem.SetSiblingIndex(iIndex);
                }

                Transform aItemUpper = contentPanelUpperTR.GetChild(i);
                if (aItemUpper != null)
                {
                    aItemUpper.SetSiblingIndex(iIndex);
                }
            }

            // Resets each panel's pivot to the centre. It shifts localPosition by the pivot change
            // times the rect size, so each panel stays where it was on screen.
            UpdateElements();
            m_bPreparingSlots = false;
		}

		/// <summary>
		/// Every entry is created in both panels, so each panel holds a full copy of the reel.
		/// </summary>
		private void _addSlotItem(string aID,
                                            string aImageURL,
			                                string aText,
                                            string aOnlyText = "")
		{
			_addNewSlotItem(contentPanelTR,aID, aImageURL, aText, aOnlyText);
			_addNewSlotItem(contentPanelUpperTR,aID, aImageURL, aText, aOnlyText);
		}

        private void _addNewSlotItem(Transform aParent, 
                                     string aID, 
                                     string aImageURL, 
                                     string aText,
                                     string aOnlyText = "")
		{
            // A non-empty aOnlyText shows just that label and hides the regular text; the image is
            // still set from aImageURL.
            bool bIsOnlyText = !string.IsNullOrEmpty(aOnlyText);

			GameObject aNewObjectGO = GameObjectPool.Get(m_SlotItem.gameObject);
			SlotItem aNewObject = aNewObjectGO.GetComponent<SlotItem>();
			// Tracked so that the next preparation can release these items back to the pool.
			m_slotItemList.Add(aNewObject);
			aNewObject.transform.SetParent(aParent,false);
			aNewObject.gameObject.SetActive(true);

            aNewObject.ID.text = aID;
			aNewObject.Text.text = aText;
            aNewObject.Image.setImage(aImageURL);
            aNewObject.OnlyText.text = aOnlyText;

            aNewObject.Text.gameObject.SetActive(!bIsOnlyText);
            aNewObject.OnlyText.gameObject.SetActive(bIsOnlyText);
		}

		private void UpdateElements()
		{
			Vector2 aPivot = new Vector2(0.5f, 0.5f);
			RectTransform mRect = (RectTransform)contentPanelTR.transform;
			Vector2 oSize = mRect.rect.size;
			Vector2 deltaPivot = mRect.pivot - aPivot;
			Vector3 pivotAdjustment = new Vector3(deltaPivot.x * oSize.x, deltaPivot.y * oSize.y);
			mRect.pivot = aPivot;
			mRect.localPosition -= pivotAdjustment;

			mRect = (RectTransform)contentPanelUpperTR.transform;
			oSize = mRect.rect.size;
			deltaPivot = mRect.pivot - aPivot;
			pivotAdjustment = new Vector3(deltaPivot.x * oSize.x, deltaPivot.y * oSize.y);
			mRect.pivot = aPivot;
			mRect.localPosition -= pivotAdjustment;
		}

		/// <summary>
		/// Runs only while IsRunning is true. Each step does one of three things: wraps the current
		/// panel once it has scrolled a full parent height, decelerates and snaps when stopping, or
		/// simply scrolls.
		/// </summary>
		private void FixedUpdate()
        {
            if (IsRunning == false)
                return;

            RectTransform currectRectTransform = (RectTransform)currentContentPanel.transform;
            // Panels move down, so their anchored Y falls below the start value. Once the drop
            // reaches the parent height, the panel is moved to sit directly above the other one,
            // its Y becoming the other's Y plus its own height. The other panel then becomes the
            // one watched.
            float fDistanceMoved = (m_fYStartPos - currectRectTransform.anchoredPosition.y);
            if(fDistanceMoved >= m_rtParent.sizeDelta.y)
            {
                GameObject nextContentPanel = null;
                if(currentContentPanel == contentPanel)
                {
                    nextContentPanel = contentPanelUpper;
                }
                else
                {
                    nextContentPanel = contentPanel;
                }

                Vector3 pos = currentContentPanel.transform.localPosition;
                pos.y = nextContentPanel.transform.localPosition.y + currectRectTransform.sizeDelta.y;
                currentContentPanel.transform.localPosition = pos;

                currentContentPanel = nextContentPanel;
            }
            else if(m_bStop == true && m_Target != null && m_TargetUpper != null)
            {
                if (SnapMode)
                {
                    // Within one step of centre, the reel stops. Both panels shift by the same
                    // offset so the target lands exactly on centre and the panels stay adjacent.
                    if (Mathf.Abs(parentPanel.transform.position.y - m_SnapTarget.transform.position.y) <= m_currentScrollSpeed)
                    {
                        IsRunning = false;
                        // The offset is measured in world space. Both panels are shifted by it so
                        // they remain stacked.
                        float fDiffInPos = m_SnapTarget.transform.position.y - parentPanel.transform.position.y;

                        Vector3 contentPos = m_SnapTargetContentPanel.transform.position;
                        contentPos.y = contentPos.y - fDiffInPos;
                        m_SnapTargetContentPanel.transform.position = contentPos;

                        GameObject nextContentPanel = null;
                        if (m_SnapTargetContentPanel == contentPanelUpper)
                        {
                            nextContentPanel = contentPanel;
                        }
                        else
                        {
                            nextContentPanel = contentPanelUpper;
                        }

                        contentPos = nextContentPanel.transform.position;
                        contentPos.y = contentPos.y - fDiffInPos;
                        nextContentPanel.transform.position = contentPos;
                        return;
                    }

                    // Slows the target speed by the current speed times deltaTime, never below 15,
                    // so the reel creeps toward the centre until it is within one step.
                    m_ScrollSpeed = m_ScrollSpeed - (m_currentScrollSpeed * Time.deltaTime);
                    if (m_ScrollSpeed <= MIN_SCROLL_SPEED_SANP)
                        m_ScrollSpeed = MIN_SCROLL_SPEED_SANP;

                    RotateSlots();
                }
                else
                {
                    // Snapping waits until the displayed speed has fallen to 20 and a target copy
                    // is within a third of the parent height of the centre.
                    if (m_currentScrollSpeed <= MIN_SCROLL_SPEED)
                    {
                        if (((Mathf.Abs(parentPanel.transform.position.y - m_Target.transform.position.y) <= m_rtParent.sizeDelta.y / 3f) || (Mathf.Abs(parentPanel.transform.position.y - m_TargetUpper.transform.position.y) <= m_rtParent.sizeDelta.y / 3f)))
                        {
                            SnapMode = true;
                            // The nearer copy is used when it lies above the centre, where the
                            // downward scroll will carry it in. When the nearer copy is already at
                            // or below the centre, the copy in the other panel is used instead.
                            if (Mathf.Abs(parentPanel.transform.position.y - m_Target.transform.position.y) > Mathf.Abs(parentPanel.transform.position.y - m_TargetUpper.transform.position.y))
                            {
                                if (parentPanel.transform.position.y - m_TargetUpper.transform.position.y < 0)
                                {
                                    m_SnapTarget = m_TargetUpper;
                                }
                                else
                                {
                                    m_SnapTarget = m_Target;
                                }
                            }
                            else
                            {
                                if (parentPanel.transform.position.y - m_Target.transform.position.y < 0)
                                {
                                    m_SnapTarget = m_Target;
                                }
                                else
                                {
                                    m_SnapTarget = m_TargetUpper;
                                }
                            }

                            // The snap target's parent is the panel shifted first when the entry
                            // reaches the centre.
                            m_SnapTargetContentPanel = m_SnapTarget.transform.parent.gameObject;

                            return;
                        }
                    }

                    // The decrement grows by 0.5 on each step, so deceleration speeds up until the
                    // floor of 20 is reached. With a fixed step of 0.02 s, it removes 0.02, then
                    // 0.03, then 0.04.
                    m_ScrollSpeed = m_ScrollSpeed - (m_iSpeedDecrementerMultiplier * Time.deltaTime);
                    m_iSpeedDecrementerMultiplier = m_iSpeedDecrementerMultiplier + 0.5f;
                    if (m_ScrollSpeed <= MIN_SCROLL_SPEED)
                        m_ScrollSpeed = MIN_SCROLL_SPEED;

                    RotateSlots();
                }
            }
            else
            {
                RotateSlots();
            }
        }

        /// <summary>
        /// Lerp factor for RotateSlots, set back to zero by _reset.
        /// </summary>
        private float t = 0.0f;

        /// <summary>
        /// The displayed speed approaches m_ScrollSpeed through Lerp, with t clamped to 1, so it
        /// equals the target once about one second of deltaTime has accumulated. Both panels then
        /// move down by that amount on each call, without scaling by deltaTime.
        /// </summary>
        private void RotateSlots()
        {
            t += 1.0f * Time.deltaTime;
            m_currentScrollSpeed = Mathf.Lerp(m_currentScrollSpeed, m_ScrollSpeed, t);
            Vector3 pos = contentPanel.transform.localPosition;
            Vector3 posUpper = contentPanelUpper.transform.localPosition;
            pos.y = pos.y - m_currentScrollSpeed;
            contentPanel.transform.localPosition = pos;

            posUpper.y = posUpper.y - m_currentScrollSpeed;
            contentPanelUpper.transform.localPosition = posUpper;
        }
	}
}
