using System.Linq;
using GaltaRio.LudoParty;
using GaltaRio.LudoParty.UI;
using GaltaRio.ToolBox.Accounts;
using LudoHost;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class MenuMatchTests : Lobby
	{
		[Theory]
		[InlineData("m_Offline2P", 2, "m_VariationClassicToggle")]
		[InlineData("m_Offline4P", 4, "m_VariationQuickToggle")]
		public void AGameAgainstTheComputerEndsOnTheEndScreenAndReturnsToTheLobby(string playersToggle, int seats, string variationToggle)
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "toggle GameOptions." + playersToggle + " on", "toggle GameOptions." + variationToggle + " on", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			GaltaRio.Ludo.Gameplay.GameplayManager gameplay = Object.FindObjectOfType<GameController>().Gameplay;
			Assert.Equal(seats, gameplay.MaxPlayers);
			Assert.Equal(seats, Commands.Shown<PlayerUI>().Count(p => p.LinkedPlayer != null));
			// The table gets ready once: the first turn is this phone's, and the bet is taken once.
			Engine.Run(1);
			Assert.Same(gameplay.LocalPlayer, gameplay.CurrentTurnPlayer);
			Assert.Equal(AccountManager.LocalPlayer.Coins - gameplay.BetAmount, Game.Instance.PlayerCoins);

			PlayMyTurns(() => Shown.Contains("[EndGameUI]"));
			Do("press EndGameUI.OnClickLobby");
			Until("[MainMenuUI]");
			Engine.Run(3);
			Assert.DoesNotContain("[InGameUI]", Shown);
			Assert.True(Game.Instance.IsInLobby);
			Assert.Equal(AccountManager.LocalPlayer.Coins, Game.Instance.PlayerCoins);
		}

		[Fact]
		public void TheNextMatchAlsoStaysOnItsEndScreen()
		{
			LogIn();
			for (int match = 0; match < 2; match++)
			{
				Do("press MainMenuUI.OnClickPlayOffline", "toggle GameOptions.m_VariationQuickToggle on", "press GameOptions.OnClickPlay");
				Until("[InGameUI]");
				// The options screen opens again on the choice it shows.
				Assert.Contains("VariationText: \"Quick\"", Shown);
				PlayMyTurns(() => Shown.Contains("[EndGameUI]"));
				Engine.Run(3);
				Assert.Contains("[EndGameUI]", Shown);
				Do("press EndGameUI.OnClickLobby");
				Until("[MainMenuUI]");
			}
		}

		[Fact]
		public void ExitToLobbyDuringAMatch()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			Do("press InGameUI.OnClickPause", "press InGameUI.OnClickExitToLobby");
			Engine.Run(3);
			Assert.DoesNotContain("[InGameUI]", Shown);
			Assert.Contains("[MainMenuUI]", Shown);
			Assert.True(Game.Instance.IsInLobby);
		}

		[Fact]
		public void APawnSentToBaseDuringItsMoveStillReleasesTheBoard()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			// A seat that leaves (a ranked bot) has its pawns reset and hidden while its last move is drawn.
			LudoPawnController pawn = Commands.Shown<LudoPawnController>().First();
			bool finished = false;
			pawn.moveBySteps(3, true, false, () => finished = true);
			pawn.goToStartPosition(false, () => pawn.Hide());
			Engine.Run(3);
			Assert.True(finished);
		}

		[Fact]
		public void AfterItsCaptureAMasterSeatsPawnIsDrawnIntoTheHomeColumn()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "toggle GameOptions.m_VariationMasterToggle on", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			GaltaRio.Ludo.Gameplay.GameplayManager gameplay = Object.FindObjectOfType<GameController>().Gameplay;
			Assert.True(Engine.RunUntil(() => gameplay.CurrentTurnPlayer == gameplay.LocalPlayer, 10));
			GaltaRio.Ludo.Gameplay.Player me = gameplay.LocalPlayer, bot = gameplay.Players.Single(p => p != me);
			// The bot's pawn waits three cells ahead of the phone's first pawn; the second pawn is near the home entry.
			Put(me, 5, 50, 0, 0);
			Put(bot, 34, 0, 0, 0);
			PlayerUI seat = Commands.Shown<PlayerUI>().Single(p => p.LinkedPlayer == me);
			Assert.True(seat.HomeLock);
			Match.Dice(gameplay, 3, 4);
			Assert.True(Engine.RunUntil(() => Tap("OnClickRollDice"), 10));
			Until("selectable");
			Do("press LudoPawnController.OnClick LudoPawnController#1");
			Assert.True(Engine.RunUntil(() => me.Kills == 1 && me.CanRoll, 10), Shown);
			Assert.False(seat.HomeLock);
			Assert.True(Engine.RunUntil(() => Tap("OnClickRollDice"), 10));
			Until("selectable");
			Do("press LudoPawnController.OnClick LudoPawnController#2");
			Until("PawnBottomLeft1] at HomeColumn", 10);
		}

		[Fact]
		public void OnTheCircuitAJumpPastItsEndWrapsAndAJointOnTheExtraCellBlocks()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "toggle GameOptions.m_VariationMasterToggle on", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			GameController controller = Object.FindObjectOfType<GameController>();
			GaltaRio.Ludo.Gameplay.Player me = controller.Gameplay.LocalPlayer, bot = controller.Gameplay.Players.Single(p => p != me);
			Assert.True(Engine.RunUntil(() => controller.Gameplay.CurrentTurnPlayer == me, 10));
			PlayerUI mine = Commands.Shown<PlayerUI>().Single(p => p.LinkedPlayer == me), bots = Commands.Shown<PlayerUI>().Single(p => p.LinkedPlayer == bot);
			// The bot's joint stands on the cell before the phone's start, where the phone's circling pawns pass.
			int cell = System.Array.IndexOf(bots.Pawns[0].path, mine.Pawns[0].circulatPointExtra) + 1;
			Put(me, 50, 49, 0, 0);
			Put(bot, cell, cell, 0, 0);
			Assert.True(bots.Pawns[0].CreatePawnJoint(bots.Pawns[1]));
			Assert.True(controller.isBlockedByJointToken(me, 0, 52));
			// A pawn drawn without animation past the circuit's end (as a rejoin draws it) lands after the start.
			mine.Pawns[1].moveBySteps(6, false, true);
			Assert.Same(mine.Pawns[1].path[2].GetComponentInChildren<LudoPathObjectController>(true), mine.Pawns[1].getCurrentLudoPathObjectController());
		}

		/// <summary>Sets a seat's tokens and draws its pawns there.</summary>
		private static void Put(GaltaRio.Ludo.Gameplay.Player player, params int[] tokens)
		{
			player.Tokens = tokens;
			PlayerUI seat = Commands.Shown<PlayerUI>().Single(p => p.LinkedPlayer == player);
			for (int i = 0; i < tokens.Length; i++)
			{
				seat.Pawns[i].moveBySteps(tokens[i], false, true);
				seat.Pawns[i].Position = tokens[i];
			}
			Engine.Run(0.2f);
		}

		[Fact]
		public void APrivateTableOpenedAfterACancelledQuickSearchGetsNoBot()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOnline", "press GameOptions.OnClickPlay", "press SearchingPlayers.OnCloseButtonClicked");
			Engine.Run(2);
			// The engine draws a table's PIN from the wall clock's second, which a phone's taps outlast.
			System.Threading.Thread.Sleep(1100);
			Do("press MainMenuUI.OnClickPlayPrivate", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			Engine.Run(GaltaRio.LudoParty.GameConfig.Config.GameOptions.BotAddTimerDelayOnline * 3);
			GaltaRio.Ludo.Gameplay.GameplayManager gameplay = Object.FindObjectOfType<GameController>().Gameplay;
			Assert.Single(gameplay.Players);
			Assert.Contains(gameplay.PinCode.ToString(), Shown);
		}

		[Fact]
		public void AQuickTableLostBeforeItsSeatsFillEndsItsBotTimer()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOnline", "press GameOptions.OnClickPlay");
			Assert.True(Engine.RunUntil(() => BotTimers() == 1, 2));
			Do("network off");
			Until(InfinityEngine.Localization.ISILocalization.GetValueOf("connect_to_game_error"));
			Do("network on", "wait 5");
			Assert.Equal(0, BotTimers());
		}

		/// <summary>The game controller's periodic timers (the quick table's bot timer).</summary>
		private static int BotTimers()
		{
			object timers = typeof(GaltaRio.ToolBox.Common.Utilities.Timer.TimerManager).GetField("_timerList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GaltaRio.ToolBox.Common.Utilities.Timer.TimerManager.Instance);
			return ((System.Collections.IDictionary)timers).Values.Cast<object>().Count(t => Equals(t.GetType().GetField("Type").GetValue(t), GaltaRio.ToolBox.Common.Utilities.Timer.TimerType.PERIODIC)
				&& ((System.Delegate)t.GetType().GetField("TimerCallback").GetValue(t)).Method.DeclaringType.FullName.StartsWith(typeof(GameController).FullName));
		}

		[Fact]
		public void AnOnlineTableIsFilledWithBotsAfterTheDelay()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOnline", "press GameOptions.OnClickPlay");
			Assert.Contains("[SearchingPlayers]", Shown);
			Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<GameController>().Gameplay.Players.Count == 2, 10));
			Assert.Equal(GaltaRio.Ludo.Gameplay.PlayerType.Bot, Object.FindObjectOfType<GameController>().Gameplay.Players[1].Type);
		}

		[Fact]
		public void APrivateTableShowsItsPinToShare()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayPrivate", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			string pin = Object.FindObjectOfType<GameController>().Gameplay.PinCode.ToString();
			Assert.Contains(pin, Shown);
			Do("press InGameUI.OnClickPrivateCodeShareGeneric");
			Assert.Contains(pin, NativeShare.LastShared);
			Do("press InGameUI.OnClickPrivateCodeLobby");
			Engine.Run(3);
			Assert.DoesNotContain("[InGameUI]", Shown);
			Assert.True(Game.Instance.IsInLobby);
		}

		/// <summary>A second account of this process holds a private table; the phone joins it with its PIN.</summary>
		private Match APrivateTableThePhoneJoins(GaltaRio.Ludo.Gameplay.GameType type, int bet)
		{
			StartApp();
			ReturnCode? login = null;
			AccountManager.login(AccountType.GUEST, code => login = code);
			Assert.True(Engine.RunUntil(() => login == ReturnCode.OK, 10));
			Game.Instance.CurrentGameType = Game.GameType.Private;
			Match host = new Match(type, 2, bet, true);
			host.Gameplay.initialize();
			Assert.True(Engine.RunUntil(() => host.Initialized, 10));

			Do("press LoginScreenUI.OnClickGuestLogin");
			Until("[MainMenuUI]");
			Do("press MainMenuUI.OnClickPlayPrivate", "type GameOptions.m_CodeInputField " + host.Gameplay.PinCode, "press GameOptions.OnClickJoinWithCode");
			Assert.True(Engine.RunUntil(() => host.Ready, 10), string.Join("\n", host.Events));
			return host;
		}

		[Fact]
		public void ASecondAccountJoinsAPrivateTableWithItsPinAndPlaysItOut()
		{
			Match host = APrivateTableThePhoneJoins(GaltaRio.Ludo.Gameplay.GameType.Master, 250);
			GaltaRio.Ludo.Gameplay.GameplayManager mine = Object.FindObjectOfType<GameController>().Gameplay;
			Assert.Equal(host.Gameplay.CurrentRoom.Name, mine.CurrentRoom.Name);
			Assert.Equal(GaltaRio.Ludo.Gameplay.GameType.Master, mine.Type);
			Assert.Equal(250, mine.BetAmount);
			Until("VariationText: \"Master\"");

			// The host's pawn waits two cells past the phone's start; the phone's first pawn out
			// goes there, and the host (the master, who alone tries captures) lands on it.
			host.AutoPlay = false;
			host.Place(host.Local, 27, 0, 0, 0);
			Assert.True(Engine.RunUntil(() => host.Gameplay.CurrentTurnPlayer == host.Local, 10));
			host.Gameplay.actionTurnComplete();
			Match.Dice(mine, 6, 1, 2);
			PlayMyTurns(() => mine.LocalPlayer.Tokens.Contains(2) && host.Gameplay.CurrentTurnPlayer == host.Local, 60);
			int token = System.Array.IndexOf(mine.LocalPlayer.Tokens, 2);
			LudoPawnController pawn = Commands.Shown<PlayerUI>().Single(p => p.LinkedPlayer == mine.LocalPlayer).Pawns[token];
			host.Dice(1, 2);
			host.AutoPlay = true;
			host.RollDelay = 1;
			host.Gameplay.actionRoll();
			// The phone draws its captured pawn back at its base.
			Assert.True(Engine.RunUntil(() => mine.LocalPlayer.Tokens[token] == 0 && pawn.Position == 0, 20), string.Join("\n", host.Events));

			// The phone rolls as soon as its turn comes, with nothing to move, and that turn ends too.
			PlayMyTurns(() => Shown.Contains("[EndGameUI]"));
			Do("press EndGameUI.OnClickLobby");
			Until("[MainMenuUI]");
		}

		[Fact]
		public void ChatReachesTheOtherSeatAndShowsInTheSendersBubbleAndInTheHistory()
		{
			Match host = APrivateTableThePhoneJoins(GaltaRio.Ludo.Gameplay.GameType.Classic, 100);
			System.Collections.Generic.List<string> heard = new System.Collections.Generic.List<string>();
			host.Gameplay.OnChatMessage += (p, message) => heard.Add(message);
			Assert.True(Engine.RunUntil(() => UIController.Instance.InGameUI.ChatButton.interactable, 10));

			// The phone's typed text reaches the other seat; an empty one is not sent.
			Do("press InGameUI.OnClickChat", "type InGameChat.m_CustomChatInputField Hello there", "press InGameChat.OnClickSendChatMessage");
			// A preset phrase goes as its key, which each reader shows in its own language.
			Do("press InGameUI.OnClickChat");
			int gg = Commands.Shown<TextChatPreset>().ToList().FindIndex(t => t.PresetText == "Good game!") + 1;
			Do("press InGameChat.OnTextPresetClicked TextChatPreset#" + gg);
			Do("press InGameUI.OnClickChat", "type InGameChat.m_CustomChatInputField", "press InGameChat.OnClickSendChatMessage", "press InGameChat.Hide");
			// The other seat's text and emoji (what its chat screen sends) show in its bubble on the phone.
			PlayerUI seat = Commands.Shown<PlayerUI>().Single(p => p.LinkedPlayer != null && p.LinkedPlayer.UserId == host.Local.UserId);
			host.Gameplay.actionChat("Good luck");
			Assert.True(Engine.RunUntil(() => Commands.Shown<TMPro.TextMeshProUGUI>().Any(t => t.text == "Good luck" && t.GetComponentInParent<PlayerUI>() == seat), 5), Shown);
			host.Gameplay.actionChat("emoji-kiss");
			Assert.True(Engine.RunUntil(() => Commands.Shown<Spine.Unity.SkeletonGraphic>().Any(s => s.skeletonDataAsset?.name == "emoji-kiss" && s.GetComponentInParent<PlayerUI>() == seat), 5), Shown);
			Assert.Equal(new[] { "Hello there", "ch_gg", "Good luck", "emoji-kiss" }, heard);

			Do("press InGameUI.OnClickChat", "toggle InGameChat.m_HistoryToggle on");
			string history = Shown.Substring(Shown.IndexOf("[InGameChat]"));
			Assert.Equal(4, Commands.Shown<ChatHistoryItem>().Count());
			Assert.Contains("ChatText: \"Hello there\"", history);
			Assert.Contains("ChatText: \"Good game!\"", history);
			Assert.Contains("ChatText: \"Good luck\"", history);
			Assert.Contains("anim EmojiSkeletonGraphic: emoji-kiss", history);
		}

		[Theory]
		[InlineData("MainMenuUI.OnClickPlayOffline")]
		[InlineData("MainMenuUI.OnClickPlayLocal")]
		public void ADroppedConnectionIsRejoinedWhileTheOverlayCountsTheTries(string mode)
		{
			LogIn();
			Do("press " + mode, "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			GaltaRio.Ludo.Gameplay.GameplayManager gameplay = Object.FindObjectOfType<GameController>().Gameplay;
			string room = gameplay.CurrentRoom.Name;
			PlayMyTurns(() => gameplay.LocalPlayer.Tokens.Any(t => t > 0) && gameplay.CurrentTurnPlayer != gameplay.LocalPlayer);
			int[] tokens = gameplay.LocalPlayer.Tokens.ToArray();
			long coins = Game.Instance.PlayerCoins;

			// The phone's network goes away for a while: the first two tries fail.
			Do("network off");
			Until(InfinityEngine.Localization.ISILocalization.GetValueOf("Reconnecting") + " 2/3", 20);
			Do("network on");
			Assert.True(Engine.RunUntil(() => gameplay.IsConnected && !Shown.Contains("[ConnectingScreen]"), 20), Shown);
			Assert.Equal(room, gameplay.CurrentRoom.Name);
			Assert.Equal(tokens, gameplay.LocalPlayer.Tokens);
			Assert.Same(gameplay.LocalPlayer, gameplay.Players.Single(p => p.UserId == gameplay.LocalPlayer.UserId));
			// The table is not set up again: no more seats join.
			Engine.Run(5);
			Assert.Equal(2, gameplay.Players.Count);
			// The bet is not taken again.
			Assert.Equal(coins, Game.Instance.PlayerCoins);
			Assert.Contains("[InGameUI]", Shown);
			// The computer's or the second player's seat is back too, and the match plays on to its end.
			PlayMyTurns(() => Shown.Contains("[EndGameUI]"));
		}
	}
}
