using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using InfinityEngine.Localization;
using GaltaRio.ToolBox.Common.Core;
using DG.Tweening;

namespace GaltaRio.LudoParty.UI
{
	/// <summary>
	/// Shop: one tab each for coins, gems and the XP booster, each listing an IAPItemUI card per
	/// catalog item of that kind, sorted by the item's order. Tapping a card buys the item through
	/// IAPManager; the result arrives through IAPManager.onPurchaseComplete.
	/// </summary>
	public class IAPScreenUI : UIBase
	{
#pragma warning disable 0649
		[SerializeField] private Toggle m_CoinsTab;
		[SerializeField] private Toggle m_GemsTab;
		[SerializeField] private Toggle m_XPBoosterTab;

		[SerializeField] private GameObject m_IAPItemPrefab;
		[SerializeField] private GameObject m_IAPItemParent;

		[SerializeField] private GameObject m_MainPanel;
		[SerializeField] private DOTweenAnimation m_TransitionTween;
		[SerializeField] private GameObject m_BlockerBG;
		[SerializeField] private DOTweenAnimation m_BlockerFadeTween;

		private IAPType m_CurrentTab = IAPType.COINS;
		private List<IAPItemUI> m_currentItems = new List<IAPItemUI>();

		/// <summary>
		/// Opens the shop on the tab for a_Tab (COINS, GEMS or XP_BOOSTER).
		/// </summary>
		public void ShowWithTab(IAPType a_Tab)
		{
			m_CurrentTab = a_Tab;
			m_CoinsTab.isOn = a_Tab == IAPType.COINS;
			m_GemsTab.isOn = a_Tab == IAPType.GEMS;
			m_XPBoosterTab.isOn = a_Tab == IAPType.XP_BOOSTER;
			Show();
		}

		/// <summary>
		/// Bound to every tab toggle; only the toggle being switched on changes the tab.
		/// </summary>
		public void OnTabToggleChanged(Toggle a_Tab)
		{
			if (!a_Tab.isOn)
			{
				return;
			}

			IAPType tab = IAPType.COINS;
			if (a_Tab == m_GemsTab)
			{
				tab = IAPType.GEMS;
			}
			else if (a_Tab == m_XPBoosterTab)
			{
				tab = IAPType.XP_BOOSTER;
			}

			if (tab != m_CurrentTab)
			{
				m_CurrentTab = tab;
				_buildItems();
			}
		}

		/// <summary>
		/// Bound to the buy button of the card. Before the store is ready there is nothing to buy
		/// from, so the purchase fails at once.
		/// </summary>
		public void OnClickItem(IAPItemUI a_Item)
		{
			if (IAPManager.IsReady)
			{
				IAPManager.InitiatePurchase(a_Item.ID);
			}
			else
			{
				SingletonBehaviour<UIController>.Instance.MessageDialog.SetDataAndShow(ISILocalization.GetValueOf("ERROR"), null,
					ISILocalization.GetValueOf("purchase_fail"), ISILocalization.GetValueOf("OK"), null, string.Empty, null);
			}
		}

		/// <summary>
		/// Rebuilds the cards of the current tab from IAPManager.Catalog, which stays empty until
		/// the catalog has been fetched. Items for another platform are left out, as IAPManager
		/// leaves them out of the store.
		/// </summary>
		private void _buildItems()
		{
			foreach (IAPItemUI item in m_currentItems)
			{
				UnityPooler.GameObjectPool.Release(item.gameObject);
			}
			m_currentItems.Clear();

			if (IAPManager.Catalog == null)
			{
				return;
			}

			List<IAPItemData> items = new List<IAPItemData>();
			foreach (CatalogItem catalogItem in IAPManager.Catalog)
			{
				IAPItemData data = new IAPItemData();
				data.ID = catalogItem.ItemId;
				data.IAPType = _getIAPType(catalogItem.ItemClass);
				data.IconURL = catalogItem.ItemImageUrl;
				data.Value = catalogItem.DisplayName;
				// The store's price in the player's currency; until the store has one, the catalog's
				// real-money price (in US cents).
				data.Cost = IAPManager.IsReady ? IAPManager.GetLocalizedPriceString(catalogItem.ItemId) : string.Empty;
				uint cents;
				if (string.IsNullOrEmpty(data.Cost) && catalogItem.VirtualCurrencyPrices != null && catalogItem.VirtualCurrencyPrices.TryGetValue("RM", out cents))
				{
					data.Cost = (cents / 100m).ToString("$0.00", CultureInfo.InvariantCulture);
				}
				data.CustomData = string.IsNullOrEmpty(catalogItem.CustomData) ? new IAPItemCustomData() : JObject.Parse(catalogItem.CustomData).ToObject<IAPItemCustomData>();

				if (data.IAPType == m_CurrentTab && (string.IsNullOrEmpty(data.CustomData.Platform) || string.Equals(data.CustomData.Platform, "android")))
				{
					items.Add(data);
				}
			}

			foreach (IAPItemData data in items.OrderBy(x => x.CustomData.Order))
			{
				GameObject itemObject = UnityPooler.GameObjectPool.Get(m_IAPItemPrefab);
				itemObject.SetActive(true);
				itemObject.transform.SetParent(m_IAPItemParent.transform);
				itemObject.transform.localScale = Vector3.one;
				itemObject.transform.SetAsLastSibling();

				IAPItemUI item = itemObject.GetComponent<IAPItemUI>();
				item.ID = data.ID;
				item.IAPType = data.IAPType;
				item.IconURL = data.IconURL;
				item.Value = data.Value;
				item.OldValue = data.CustomData.OldValue;
				item.Cost = data.Cost;
				// The tagline is a localization key such as "hot" or "popular"; none hides the tag.
				item.Tag = string.IsNullOrEmpty(data.CustomData.Tag) ? string.Empty : ISILocalization.GetValueOf(data.CustomData.Tag);
				item.Multiplier = data.CustomData.Multiplier;
				m_currentItems.Add(item);
			}
		}

		private static IAPType _getIAPType(string a_strItemClass)
		{
			switch (a_strItemClass)
			{
				case "coins":
					return IAPType.COINS;
				case "gems":
					return IAPType.GEMS;
				case "xp_booster":
					return IAPType.XP_BOOSTER;
				default:
					return IAPType.NONE;
			}
		}

		private void Awake()
		{
			// Only pooled copies of the card show.
			m_IAPItemPrefab.SetActive(false);
		}

		public void PlaySound(string a_strKey)
		{
			SingletonBehaviour<Game>.Instance.PlaySound(a_strKey);
		}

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
			BackButtonHandler.PushToBackButtonStack(this);
			m_BlockerBG.SetActive(true);
			m_MainPanel.SetActive(true);
			m_BlockerFadeTween.DORestartById("blocker-fade");
			m_TransitionTween.DORestartById("transition-scale");
			_buildItems();
		}

		public override void OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			Hide();
		}

		public override void Hide()
		{
			base.Hide();
			BackButtonHandler.PopFromBackButtonStack(this);
			// Panels are switched off only when the reverse tweens reach their start.
			m_BlockerFadeTween.tween.OnRewind(() => m_BlockerBG.SetActive(false));
			m_BlockerFadeTween.DOPlayBackwardsById("blocker-fade");
			m_TransitionTween.tween.OnRewind(() => m_MainPanel.SetActive(false));
			m_TransitionTween.DOPlayBackwardsById("transition-scale");
		}
	}
}
