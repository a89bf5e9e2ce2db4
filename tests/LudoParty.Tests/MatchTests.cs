using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GaltaRio.Ludo.Gameplay;
using GaltaRio.LudoParty;
using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Utilities.Timer;
using LudoHost;
using UnityEngine.StandIn;
using Xunit;
using Player = GaltaRio.Ludo.Gameplay.Player;

namespace LudoParty.Tests
{
	public class MatchTests : Online
	{
		/// <summary>
		/// AutoPlay is off, so the test makes every local roll and move itself; the assertion
		/// ensures the local seat opens, so a test may roll straight away.
		/// </summary>
		private static Match SeatedAgainstABot(GameType type)
		{
			Match.Prepare(Game.GameType.Computer);
			Match match = new Match(type, 2) { AutoPlay = false };
			match.Seat(1);
			Assert.Equal(match.Local.Corner, match.Gameplay.CurrentTurnPlayer.Corner);
			return match;
		}

		[Fact]
		public void ATwoSeatMatchAgainstABotEndsWithRanksAndRewards()
		{
			Match.Prepare(Game.GameType.Computer);
			Match match = new Match(GameType.Classic, 2, 100);
			bool shutDown = false;
			// Subscribed before play starts, so the shutdown raised at the end of the match is not
			// missed.
			match.Gameplay.OnShutdown += () => shutDown = true;
			match.PlayToTheEnd(1);

			Assert.Equal(new[] { 1, 2 }, match.Ranks.Select(r => r.rank).OrderBy(r => r));
			// With a bet of 100, the winner of this two-seat match gets 200; the four-seat test
			// below expects 300.
			Assert.Equal(200, match.Ranks.Single(r => r.rank == 1).reward);
			Player winner = match.Ranks.Single(r => r.rank == 1).player;
			Assert.All(winner.Tokens, t => Assert.Equal(Constants.LocationHome, t));
			// Once the match has shut down, no timer of it is left running.
			Assert.True(Engine.RunUntil(() => shutDown, 10));
			Engine.Run(1);
			// Both TimerManager dictionaries, the running one and the pending one, are read by
			// reflection. No timer's Context may still point at this match's GameplayManager.
			foreach (string list in new[] { "_timerList", "_timersToAdd" })
				foreach (object timer in ((System.Collections.IDictionary)typeof(TimerManager).GetField(list, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(TimerManager.Instance)).Values)
					Assert.NotSame(match.Gameplay, timer.GetType().GetField("Context").GetValue(timer));
		}

		[Fact]
		public void AFourSeatMatchAgainstThreeBotsRanksThreeSeats()
		{
			Match.Prepare(Game.GameType.Computer);
			Match match = new Match(GameType.Classic, 4, 100);
			match.PlayToTheEnd(3);

			// A turn for TopLeft shows that the fourth corner was seated and played.
			Assert.Contains("turn " + Corner.TopLeft, match.Events);
			// Whatever the number of ranked seats, the ranks run from 1 to that count with no gap
			// or repeat.
			Assert.Equal(Enumerable.Range(1, match.Ranks.Count), match.Ranks.Select(r => r.rank).OrderBy(r => r));
			Assert.Equal(300, match.Ranks.Single(r => r.rank == 1).reward);
			Assert.All(match.Ranks.Single(r => r.rank == 1).player.Tokens, t => Assert.Equal(Constants.LocationHome, t));
		}

		[Fact]
		public void ASameDeviceSeatTakesItsOwnTurns()
		{
			// In a Local session, Match's OnPlayerRanked does not shut the engine down when the
			// local player is ranked, so play continues for the same-device seat.
			Match.Prepare(Game.GameType.Local);
			Match match = new Match(GameType.Quick, 2, 100);
			// No bots and one native seat named Ann; Mine counts Native players as this device's,
			// so AutoPlay rolls and moves for her too.
			match.PlayToTheEnd(0, 5000, "Ann");

			Player ann = match.Gameplay.Players.Single(p => p.Type == PlayerType.Native);
			Assert.Equal("Ann", ann.Nickname);
			Assert.Contains("turn " + ann.Corner, match.Events);
			Assert.Contains(match.Events, e => e.StartsWith("rolled " + ann.Corner));
			Assert.True(match.Ended);
		}

		/// <summary>Two accounts of this process meet in one room: the first creates it, the second finds it.</summary>
		private static (Match first, Match second) TwoAccountsInOneRoom(bool autoPlay)
		{
			// Both accounts live in this process. Prepare logs the guest in and the first match is
			// initialized under that account; only then does AccountManager switch to GOOGLEPLAY
			// for the second match. Ready on both sides means the second found the first's room.
			Match.Prepare(Game.GameType.Quick);
			Match first = new Match(GameType.Classic, 2, 100) { AutoPlay = autoPlay };
			first.Gameplay.initialize();
			Assert.True(Engine.RunUntil(() => first.Initialized, 30));

			ReturnCode? login = null;
			AccountManager.login(AccountType.GOOGLEPLAY, code => login = code);
			Assert.True(Engine.RunUntil(() => login == ReturnCode.OK, 30));
			Match second = new Match(GameType.Classic, 2, 100) { AutoPlay = autoPlay };
			second.Gameplay.initialize();
			Assert.True(Engine.RunUntil(() => first.Ready && second.Ready, 30), string.Join("\n", first.Events.Concat(second.Events)));
			return (first, second);
		}

		/// <summary>Two accounts in one room, the first has played its turn (a roll of 2) and it is the second's.</summary>
		private static (Match first, Match second) AtTheSecondsTurn()
		{
			(Match first, Match second) = TwoAccountsInOneRoom(false);
			// A 2 gives no extra roll, so after Play moves a pawn or ends the turn, the turn
			// passes to the second seat.
			first.Dice(2);
			Assert.True(first.Gameplay.actionRoll());
			Engine.Run(0.5f);
			first.Play(first.Local);
			Assert.True(Engine.RunUntil(() => second.Gameplay.CurrentTurnPlayer.Corner == second.Local.Corner, 10), string.Join("\n", first.Events));
			return (first, second);
		}

		[Fact]
		public void TwoAccountsMeetInOneRoomAndPlayItOut()
		{
			(Match first, Match second) = TwoAccountsInOneRoom(true);

			// Both sides report the same room, and on the first side the other seat is a Remote
			// player carrying the second account's UserId.
			Assert.Equal(first.Gameplay.CurrentRoom.Name, second.Gameplay.CurrentRoom.Name);
			Assert.Equal(PlayerType.Remote, first.Other.Type);
			Assert.Equal(second.Local.UserId, first.Other.UserId);
			Assert.True(Engine.RunUntil(() => first.Ended && second.Ended, 5000), string.Join("\n", first.Events.Skip(first.Events.Count - 30)));
			// Both sides must agree on the winner.
			Assert.Equal(first.Ranks.Single(r => r.rank == 1).player.UserId, second.Ranks.Single(r => r.rank == 1).player.UserId);
		}

		[Fact]
		public void ASeatWhoseConnectionDropsRejoinsWithItsPawnsAndPlaysOn()
		{
			(Match first, Match second) = TwoAccountsInOneRoom(true);
			string room = second.Gameplay.CurrentRoom.Name;
			// It drops while the other seat plays, with nothing of its own on the way.
			Assert.True(Engine.RunUntil(() => second.Local.Tokens.Any(t => t > Constants.LocationBase) && first.Gameplay.CurrentTurnPlayer == first.Local, 3000));
			// Reaches the peer's private link by reflection and aborts its web socket, so the
			// connection drops from the network side rather than through shutdown.
			object link = typeof(ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient).GetField("m_link", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(second.Gameplay.LocalPlayer.Peer);
			((System.Net.WebSockets.ClientWebSocket)link.GetType().GetField("Socket").GetValue(link)).Abort();
			Assert.True(Engine.RunUntil(() => !second.Gameplay.IsConnected, 10));
			// The tokens are copied before the rejoin, so the check compares against what the room
			// hands back.
			int[] kept = second.Local.Tokens.ToArray();
			int events = second.Events.Count;

			second.Gameplay.rejoin(room);
			Assert.True(Engine.RunUntil(() => second.Gameplay.IsConnected && second.Events.Count > events, 20), string.Join("\n", second.Events.Skip(events)));
			Assert.Equal(kept, second.Local.Tokens);
			// The rejoin must update the existing local Player object instead of seating a second
			// one with the same UserId.
			Assert.Same(second.Local, second.Gameplay.Players.Single(p => p.UserId == second.Local.UserId));
			Assert.True(Engine.RunUntil(() => first.Ended && second.Ended, 5000), string.Join("\n", second.Events.Skip(second.Events.Count - 30)));
			Assert.Equal(first.Ranks.Single(r => r.rank == 1).player.UserId, second.Ranks.Single(r => r.rank == 1).player.UserId);
			// The peer's events are handled once: one rejoin, one entry.
			Assert.Single(second.Events.Skip(events), e => e == "initialized True");
		}

		[Fact]
		public void WhenThePlayerWhoseTurnItIsLeavesTheOtherPlaysOn()
		{
			(Match first, Match second) = TwoAccountsInOneRoom(false);
			// Waits until the second side also sees that it is the first seat's turn, so the
			// shutdown below happens during that turn.
			Assert.True(Engine.RunUntil(() => second.Gameplay.CurrentTurnPlayer != null && second.Gameplay.CurrentTurnPlayer.Corner == first.Local.Corner, 10));
			// The first player exits to the lobby on his own turn.
			first.Gameplay.shutdown();
			// The turn must pass to the remaining seat, and its roll must be accepted.
			Assert.True(Engine.RunUntil(() => second.Gameplay.CurrentTurnPlayer == second.Local, 10), string.Join("\n", second.Events));
			Assert.True(second.Gameplay.actionRoll());
		}

		[Fact]
		public void TheMasterEndsARemoteSeatsTurnAfterThreeSixes()
		{
			(Match first, Match second) = AtTheSecondsTurn();

			// Each 6 grants another roll, so all three actionRoll calls succeed.
			second.Dice(6, 6, 6);
			for (int i = 0; i < 3; i++)
			{
				Assert.True(second.Gameplay.actionRoll());
				Engine.Run(0.5f);
			}
			// The first device created the room and acts as master, so it ends the remote seat's
			// turn. Both sides must record that end.
			Assert.True(Engine.RunUntil(() => first.Events.Contains("end " + second.Local.Corner) && second.Events.Contains("end " + second.Local.Corner), 5), string.Join("\n", first.Events));
			Assert.True(Engine.RunUntil(() => second.Gameplay.CurrentTurnPlayer.Corner == first.Local.Corner, 5));
		}

		[Fact]
		public void ARemoteSeatThatEndsItsTurnEarlyLeavesTheNextSeatItsTimeToRoll()
		{
			(Match first, Match second) = AtTheSecondsTurn();

			// The remote seat rolls, moves and ends its turn well inside its time to act.
			second.Place(second.Local, 5, 0, 0, 0);
			second.Dice(3);
			Assert.True(second.Gameplay.actionRoll());
			// Three seconds let the roll reach both devices. The first Play moves the pawn from 5
			// by 3; the second Play, with no rolls left, completes the turn.
			Engine.Run(3);
			second.Play(second.Local);
			Engine.Run(0.5f);
			second.Play(second.Local);
			Assert.True(Engine.RunUntil(() => first.Gameplay.CurrentTurnPlayer == first.Local, 5), string.Join("\n", first.Events));
			int events = first.Events.Count;
			// Almost a full roll time passes with the first seat idle, and its turn must still be
			// open: its time to roll is counted from its own turn.
			Engine.Run(Constants.TurnRollDuration - 1);
			Assert.DoesNotContain("end " + first.Local.Corner, first.Events.Skip(events));
		}

		[Fact]
		public void ASixRollsAgainAndThreeSixesEndTheTurn()
		{
			Match match = SeatedAgainstABot(GameType.Classic);
			match.Dice(6, 6, 6);
			Assert.True(match.Gameplay.actionRoll());
			Engine.Run(0.5f);
			// After a 6, the same seat may roll again.
			Assert.True(match.Local.CanRoll);
			Assert.True(match.Gameplay.actionRoll());
			Engine.Run(0.5f);
			Assert.True(match.Gameplay.actionRoll());
			// The third 6 ends the turn with no move at all, so every pawn stays in base.
			Assert.True(Engine.RunUntil(() => match.Events.Contains("end " + match.Local.Corner), 5));

			Assert.DoesNotContain(match.Events, e => e.StartsWith("move " + match.Local.Corner));
			Assert.All(match.Local.Tokens, t => Assert.Equal(Constants.LocationBase, t));
		}

		[Fact]
		public void ACaptureSendsTheVictimHomeAndGivesABonusTurn()
		{
			Match match = SeatedAgainstABot(GameType.Classic);
			// Match.Cell shifts each corner by 13 cells. With the two seats two corners apart, the
			// other's 34 lies on the local 8 (8 + 26 = 34), which is where a 3 from 5 lands.
			match.Place(match.Local, 5, 0, 0, 0);
			match.Place(match.Other, 34, 0, 0, 0);
			match.Dice(3);
			Assert.True(match.Gameplay.actionRoll());
			Engine.Run(0.5f);
			// actionMoveToken returns the pawn's new position: 5 + 3 = 8.
			Assert.Equal(8, match.Gameplay.actionMoveToken(0, 0));
			Assert.True(Engine.RunUntil(() => match.Events.Any(e => e.StartsWith("kill")), 5), string.Join("\n", match.Events));
			Engine.Run(0.5f);

			Assert.Contains("kill " + match.Local.Corner + " " + match.Other.Corner, match.Events);
			Assert.Equal(Constants.LocationBase, match.Other.Tokens[0]);
			Assert.Equal(1, match.Local.Kills);
			// A capture keeps the turn with the capturer, and it may roll again.
			Assert.Equal(match.Local.Corner, match.Gameplay.CurrentTurnPlayer.Corner);
			Assert.True(match.Local.CanRoll);
		}

		[Fact]
		public void InMasterTheHomeColumnOpensOnlyAfterAKill()
		{
			Match match = SeatedAgainstABot(GameType.Master);
			// Without a kill, a 4 from 50 wraps round the 52-cell track to 2; with one kill
			// recorded, the same roll gives 55 instead.
			match.Place(match.Local, 50, 0, 0, 0);
			match.Local.DiceRolls = new[] { 4 };
			// Lets the written rolls reach the engine before getMove reads them.
			Engine.Run(0.2f);

			Assert.Equal(2, match.Gameplay.getMove(match.Local, 0, 0));
			match.Local.Kills = 1;
			Engine.Run(0.2f);
			Assert.Equal(55, match.Gameplay.getMove(match.Local, 0, 0));
		}

		[Fact]
		public void InMasterTwoPawnsOnOneCellJoinMoveOnEvenRollsAndBlock()
		{
			Match match = SeatedAgainstABot(GameType.Master);
			// A 2 moves the pawn at 10 onto 12, where the second pawn already stands, so the two
			// form a joint.
			match.Place(match.Local, 10, 12, 0, 0);
			match.Place(match.Other, 36, 0, 0, 0);
			match.Dice(2);
			Assert.True(match.Gameplay.actionRoll());
			Engine.Run(0.5f);
			Assert.Equal(12, match.Gameplay.actionMoveToken(0, 0));
			Assert.True(Engine.RunUntil(() => match.Events.Contains("joint " + match.Local.Corner), 5), string.Join("\n", match.Events));

			match.Local.DiceRolls = new[] { 3, 4 };
			match.Other.DiceRolls = new[] { 3, 1 };
			Engine.Run(0.2f);
			// The last argument indexes DiceRolls. An odd 3 cannot move the joint (-1), while a 4
			// moves it from 12 to 14.
			Assert.Equal(-1, match.Gameplay.getMove(match.Local, 0, 0));
			Assert.Equal(14, match.Gameplay.getMove(match.Local, 0, 1));
			// The other seat's 36 lies on local 10, so the joint on local 12 sits on its 38. A 3
			// would pass that cell and is refused; a 1 stops short at 37.
			Assert.Equal(-1, match.Gameplay.getMove(match.Other, 0, 0));
			Assert.Equal(37, match.Gameplay.getMove(match.Other, 0, 1));
		}

		[Fact]
		public void QuickEndsWhenTheFirstPawnIsHome()
		{
			Match match = SeatedAgainstABot(GameType.Quick);
			// One kill is recorded, so with a 2 the pawn at 56 is expected to reach home and end
			// the Quick match at once.
			match.Local.Kills = 1;
			match.Place(match.Local, 56, 0, 0, 0);
			match.Dice(2);
			Assert.True(match.Gameplay.actionRoll());
			Engine.Run(0.5f);
			Assert.Equal(Constants.LocationHome, match.Gameplay.actionMoveToken(0, 0));
			Assert.True(Engine.RunUntil(() => match.Ended, 10), string.Join("\n", match.Events));

			Assert.Contains("home " + match.Local.Corner + " 0", match.Events);
			Assert.Equal(match.Local.UserId, match.Ranks.Single(r => r.rank == 1).player.UserId);
		}

		[Fact]
		public void TheBotAdvancesThePawnNearestHomeWhenItsFirstPawnIsHome()
		{
			Match match = SeatedAgainstABot(GameType.Classic);
			// One pawn is already home and the others are at 45, 10 and base. With a 3, the best
			// move must take the 45 pawn to 48.
			match.Place(match.Local, Constants.LocationHome, 45, 10, 0);
			match.Dice(3);
			Assert.True(match.Gameplay.actionRoll());
			Engine.Run(0.5f);
			Assert.True(GenericHelpers.performBestMove(match.Gameplay, match.Local));
			Assert.Equal(48, match.Local.Tokens[1]);
		}

		[Fact]
		public void TurnTimersRollForAnIdleSeatAndThenEndItsTurn()
		{
			Match match = SeatedAgainstABot(GameType.Classic);
			match.Place(match.Local, 5, 0, 0, 0);
			// The 2 is scripted but nobody calls actionRoll: the turn timer must roll for the
			// seat.
			match.Dice(2);
			// Just under TurnRollDuration shows no roll; two more seconds bring the automatic
			// roll, which uses the scripted 2.
			Engine.Run(Constants.TurnRollDuration - 1);
			Assert.DoesNotContain(match.Events, e => e.StartsWith("rolled " + match.Local.Corner));
			Engine.Run(2);
			Assert.Contains("rolled " + match.Local.Corner + " 2", match.Events);

			// The pawn at 5 could move, but nobody moves it. The turn must still be open just
			// under TurnActionDuration and ended three seconds later, leaving room for the gap
			// between the roll and the start of this wait.
			Engine.Run(Constants.TurnActionDuration - 2);
			Assert.DoesNotContain("end " + match.Local.Corner, match.Events);
			Engine.Run(3);
			Assert.Contains("end " + match.Local.Corner, match.Events);
		}

		[Fact]
		public void TheStagingPhotonSceneConnectsAddsABotAndShowsBothSeatsMoves()
		{
			List<string> exceptions = new List<string>();
			// Collects logged exceptions, so the end of the test can show that the disconnect
			// raised none.
			UnityEngine.Debug.Sink = (type, text) => { if (type == UnityEngine.LogType.Exception) exceptions.Add(text); };
			Commands host = new Commands(Scene.Load("staging-photon"));
			StagingPhoton screen = UnityEngine.Object.FindObjectOfType<StagingPhoton>();
			Assert.True(Engine.RunUntil(() => screen.Status.text == "Ready!", 10));
			host.Run("press StagingPhoton.onLogin");
			Assert.True(Engine.RunUntil(() => AccountManager.IsLoggedIn, 10));
			host.Run("press StagingPhoton.onConnect");
			Assert.True(Engine.RunUntil(() => screen.ButtonPhoton.GetComponentInChildren<UnityEngine.UI.Text>().text == "Disconnect", 10));
			host.Run("press StagingPhoton.onAddBot");

			HashSet<string> movers = new HashSet<string>();
			Assert.True(Engine.RunUntil(() =>
			{
				// Group 1 holds the mover's name from a status line such as "Name: Token 2 to cell
				// 17"; it is empty when the status has another form.
				string mover = Regex.Match(screen.Status.text, "^(.+): Token [0-3] to cell [0-9]+$").Groups[1].Value;
				if (mover != "") movers.Add(mover);
				// Stops once both seats have been seen moving and the latest move is the local
				// player's, so the local seat is next to wait for an action.
				return movers.Count == 2 && mover == AccountManager.LocalPlayer.Nickname;
			}, 300), screen.Status.text);
			Assert.Contains(AccountManager.LocalPlayer.Nickname, movers);

			// The connection drops while the local seat's next action waits: the session ends quietly.
			host.Run("network off");
			Engine.Run(5);
			host.Run("network on");
			// After the network returns the button reads Connect again: the session ended and was
			// not resumed on its own.
			Assert.Equal("Connect", screen.ButtonPhoton.GetComponentInChildren<UnityEngine.UI.Text>().text);
			Assert.Empty(exceptions);
		}
	}
}
