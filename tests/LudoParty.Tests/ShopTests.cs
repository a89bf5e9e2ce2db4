using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaltaRio.Ludo.Gameplay;
using GaltaRio.LudoParty;
using GaltaRio.LudoParty.UI;
using GaltaRio.ToolBox.Accounts;
using InfinityEngine.Localization;
using LudoHost;
using StandIn.Server;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class ShopTests : Lobby
	{
		/// <summary>
		/// Looks up the record by the current local player's id, so it points at a different record
		/// after another login.
		/// </summary>
		private static PlayFabService.Account Account
		{
			get { return Server.Store.Section<PlayFabService.State>("playfab").Accounts[AccountManager.LocalPlayer.Id]; }
		}

		/// <summary>
		/// Reads a private GameObject field of a reel by reflection; if the name does not match a
		/// field, GetField gives null and the call throws.
		/// </summary>
		private static GameObject Field(SlotMachineScroller reel, string name)
		{
			return (GameObject)typeof(SlotMachineScroller).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(reel);
		}

		/// <summary>
		/// The change runs under the store's lock so it does not race the server threads; the save
		/// happens after the lock is released.
		/// </summary>
		private static void SetOnServer(Action<PlayFabService.Account> change)
		{
			lock (Server.Store) change(Account);
			Server.Store.Save();
		}

		[Fact]
		public void ASpinWithEnoughGemsStopsOnTheServersPrizeAndChargesTheGems()
		{
			LogIn();
			Do("press MainMenuUI.OnClickLuckyDice");
			Assert.Contains("button SpinButton \"SPIN\"", Shown);
			Do("press LuckySpinUI.OnClickSpin");
			Assert.Contains("reel Reel1: spinning", Shown);
			Assert.Contains("CloseButton \"Close\" -> LuckySpinUI.Hide (disabled)", Shown);
			// Waits up to 30 seconds until no reel is spinning and the spin button is no longer
			// disabled.
			Assert.True(Engine.RunUntil(() => !Shown.Contains("spinning") && !Shown.Contains("OnClickSpin (disabled)"), 30), Shown);

			// Single also checks that this one spin is the only spin the server recorded for the
			// account.
			string prize = Server.Store.Section<BackendService.State>("backend").Spins[AccountManager.LocalPlayer.Id].Single();
			Dictionary<string, (string cell, int gems)> items = new Dictionary<string, (string, int)> { { "0", ("Bad\\nLuck", 0) }, { "spin_gems_10", ("10 Gems", 10) }, { "spin_gems_25", ("25 Gems", 25) } };
			(string cell, int gems) = items.TryGetValue(prize, out var item) ? item : ("+" + int.Parse(prize).ToString("N0", CultureInfo.InvariantCulture), 0);
			// For "spin_gems_10" this is 0 coins with 10 gems, so the server should hold 20 - 5 +
			// 10 = 25 gems and the lobby should show "25".
			int coins = items.ContainsKey(prize) ? 0 : int.Parse(prize);
			foreach (string reel in new[] { "Reel1", "Reel2", "Reel3" }) Assert.Contains("reel " + reel + ": \"" + cell + "\"", Shown);
			// Each reel stopped with its prize on the centre line.
			foreach (SlotMachineScroller reel in Commands.Shown<SlotMachineScroller>())
				Assert.Equal(Field(reel, "parentPanel").transform.position.y, Field(reel, "m_SnapTarget").transform.position.y, 2);
			Assert.Equal(20 - 5 + gems, Account.Currencies["GE"]);
			Assert.Equal(5000 + coins, Account.Currencies["CO"]);
			Until("GemBalance: \"" + (15 + gems) + "\"");
			Assert.Contains("CoinBalance: \"" + (5000 + coins).ToString("N0", CultureInfo.InvariantCulture) + "\"", Shown);
		}

		[Fact]
		public void ASpinWithTooFewGemsSaysBuySpinAndOpensTheGemsShop()
		{
			LogIn();
			// With 3 gems the account cannot pay the 5-gem spin charged in the first test.
			SetOnServer(a => a.Currencies["GE"] = 3);
			// The waits give the client time to show the server-side change before the balance is
			// checked.
			Do("wait 31");
			Assert.Contains("GemBalance: \"3\"", Shown);
			Do("press MainMenuUI.OnClickLuckyDice");
			Assert.Contains("button SpinButton \"BUY SPIN\"", Shown);
			Assert.Contains(ISILocalization.GetValueOf("spin_buy_msg"), Shown);
			Do("press LuckySpinUI.OnClickSpin");
			Assert.Contains("[IAPScreenUI]", Shown);
			Assert.Contains("toggle m_GemsTab \"Gems\" on", Shown);
			Assert.Contains("ValueText: \"50 Gems\"", Shown);
			Assert.DoesNotContain("spinning", Shown);
			Assert.Equal(3, Account.Currencies["GE"]);
			// Tapping the button opened the shop, so no spin was recorded for this account.
			Assert.False(Server.Store.Section<BackendService.State>("backend").Spins.ContainsKey(AccountManager.LocalPlayer.Id));
		}

		[Fact]
		public void APurchaseAttemptShowsPurchaseFailAndChangesNoBalance()
		{
			string fail = ISILocalization.GetValueOf("purchase_fail");
			// The store stand-in fails to start: the shop has nothing to buy from.
			LogIn();
			Do("press MainMenuUI.OnClickBuyCoins");
			Assert.Contains("ValueText: \"30,000 Coins\"", Shown);
			Assert.Contains("BuyButton \"$4.99\"", Shown);
			Do("press IAPScreenUI.OnClickItem IAPItemUI#2");
			Assert.Contains(fail, Shown);

			// A store that starts declines the payment, and the purchase fails the same way.
			UnityPurchasing.TestStoreAvailable = true;
			// The store flag is static, so finally turns it off again and the following tests find
			// a store that fails to start.
			try
			{
				// The flag takes effect only when the app starts again, hence the restart before
				// waiting for IAPManager.
				Restart();
				StartApp();
				Until("[MainMenuUI]");
				Assert.True(Engine.RunUntil(() => IAPManager.IsReady, 10));
				// The XP bar opens the booster's info, and its buy button the booster's tab.
				Do("press MainMenuUI.ShowXPBoosterInfo", "press MainMenuUI.OnClickBuyXPBooster");
				Assert.Contains("ValueText: \"XP Booster\"", Shown);
				Do("press IAPScreenUI.OnClickItem IAPItemUI#1");
				Assert.Contains(fail, Shown);
				// A paid purchase whose receipt the server refuses stays pending with the store, not lost.
				Do("press MessageDialog.OnRedButtonClicked");
				// The receipt is nested JSON: an inner json and signature pair is serialized into
				// Payload, which is serialized again.
				string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new { json = "{\"orderId\":\"GPA.1\"}", signature = "sig" });
				Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.TestDeliverPurchase("xp_booster", Newtonsoft.Json.JsonConvert.SerializeObject(new { Payload = payload })));
				Until(fail);
			}
			finally
			{
				UnityPurchasing.TestStoreAvailable = false;
			}
			// Once the dialog closes and the wait has passed, the balances must still be the
			// starting 5000 coins and 20 gems.
			Do("press MessageDialog.OnRedButtonClicked", "wait 31");
			Assert.Equal(5000, Account.Currencies["CO"]);
			Assert.Equal(20, Account.Currencies["GE"]);
			Assert.Contains("CoinBalance: \"5,000\"", Shown);
			Assert.Contains("GemBalance: \"20\"", Shown);
		}

		[Fact]
		public void AFirstWinShowsTheLevelUpTheNewMedalAndTheRatingDialog()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "press GameOptions.OnClickPlay");
			GameplayManager gameplay = UnityEngine.Object.FindObjectOfType<GameController>().Gameplay;
			Assert.True(Engine.RunUntil(() => gameplay.Players.Count == 2 && gameplay.CurrentTurnPlayer != null, 30));
			// Set only once both seats exist and a turn has begun, replacing the private _rng with
			// dice that let this phone win.
			typeof(GameplayManager).GetField("_rng", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gameplay, new WinningDice(gameplay));
			// The server's own logic (not rebuilt) grants XP and levels: level 5 reaches the second medal.
			SetOnServer(a => a.Statistics["level"] = 5);

			PlayMyTurns(() => Shown.Contains("[EndGameUI]"));
			Assert.Contains("Rank1", Shown);
			Do("press EndGameUI.OnClickLobby");

			Until("[LevelUpUI]");
			Assert.Contains("TextLevelNumber: \"5\"", Shown);
			Assert.Contains("anim MedalSkeletonGraphic: medal-silver", Shown);
			Assert.DoesNotContain("[RatingDialog]", Shown);
			Do("press LevelUpUI.OnClickOK");
			Assert.Contains("[MedalInfo]", Shown);
			Assert.DoesNotContain("[RatingDialog]", Shown);
			Do("press MedalInfo.Hide");

			Until("[RatingDialog]");
			Assert.Contains(ISILocalization.GetValueOf("rate_title_android"), Shown);
			// Cleared so the check below sees only the URL opened by the fifth star (index 4).
			Application.OpenedURLs.Clear();
			Do("toggle RatingDialog.m_Toggles[4] on", "wait 1");
			Assert.DoesNotContain("[RatingDialog]", Shown);
			Assert.Equal(new[] { "market://details?id=" + Application.identifier }, Application.OpenedURLs);
		}

		[Fact]
		public void AStarPickedThenTheBackKeyOrTheRateButtonReportsOnceAtMost()
		{
			LogIn();
			RatingDialog rating = UIController.Instance.RatingDialog;
			int reports = 0;
			// Counts each report; whether the rating is good is ignored.
			rating.OnRate = good => reports++;
			// reports is not reset between rounds, so the back-key round has to come first: 0
			// after it, 1 after the button round.
			foreach (bool back in new[] { true, false })
			{
				rating.Show();
				Engine.Run(1);
				// The third star, and within half a second the back key (no rating) or the button (one).
				Assert.True(Commands.Shown<UnityEngine.UI.Toggle>().Single(t => t.name == "Star3").Tap());
				if (back) Commands.Back(); else Assert.True(Tap("OnActionButtonClicked"));
				Engine.Run(1);
				Assert.DoesNotContain("[RatingDialog]", Shown);
				Assert.Equal(back ? 0 : 1, reports);
			}
		}

		/// <summary>
		/// The master's dice: the bot always rolls 1 and never leaves its base; this device's player
		/// rolls a 6 to bring a pawn out and then just enough to walk its one pawn on the path home.
		/// </summary>
		private class WinningDice : System.Random
		{
			private readonly GameplayManager m_gameplay;
			private int m_face;

			public WinningDice(GameplayManager gameplay) { m_gameplay = gameplay; }

			public override int Next(int minValue, int maxValue)
			{
				// The die is drawn with an upper bound of 7, so each roll picks a new face; other
				// calls reuse it.
				if (maxValue == 7) m_face = Face(m_gameplay.CurrentTurnPlayer);
				// The engine's bias towards a 6 while pawns wait in base keeps the face.
				if (maxValue == 101) return m_face == 6 ? 1 : 99;
				return m_face;
			}

			private int Face(GaltaRio.Ludo.Gameplay.Player p)
			{
				// Any seat other than this phone's rolls 1.
				if (p.Id != m_gameplay.LocalPlayer.Id) return 1;
				int[] onPath = p.Tokens.Where(t => t >= Constants.LocationPathBegin && t < Constants.LocationHome).ToArray();
				// With no pawn on the path it rolls 6, or 5 if a 6 was already among its rolls.
				if (onPath.Length == 0) return p.DiceRolls.Contains(6) ? 5 : 6;
				// Never more than 5 and never past home: 3 cells from home gives 3, 12 cells gives
				// 5.
				return Math.Min(5, Constants.LocationHome - onPath.Max());
			}
		}
	}
}
