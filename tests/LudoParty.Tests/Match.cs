using System.Collections.Generic;
using System.Linq;
using GaltaRio.Ludo.Gameplay;
using GaltaRio.LudoParty;
using GaltaRio.ToolBox.Accounts;
using UnityEngine.StandIn;
using Xunit;
using Player = GaltaRio.Ludo.Gameplay.Player;

namespace LudoParty.Tests
{
	/// <summary>
	/// Drives a GameplayManager the way GameController does: this device's seats roll and move, the
	/// master checks captures after each move, bots are left to themselves. The board answers the
	/// engine's cell questions with a plain geometry: 52 shared cells, each corner's start 13 on.
	/// </summary>
	public class Match : IGameState
	{
		public readonly GameplayManager Gameplay;
		public readonly List<string> Events = new List<string>();
		public readonly List<(Player player, int rank, int reward)> Ranks = new List<(Player, int, int)>();
		public bool Ended, Initialized, Ready;
		/// <summary>Whether this device's seats play by themselves.</summary>
		public bool AutoPlay = true;
		/// <summary>How long this device's dice take, as a phone's dice animation does.</summary>
		public float RollDelay;

		public Match(GameType type, byte players, int bet = 100, bool isPrivate = false)
		{
			Gameplay = new GameplayManager(this, type, players, bet, isPrivate);
			Gameplay.OnInitialized += ok => { Initialized = ok; Events.Add("initialized " + ok); };
			Gameplay.OnPlayerJoined += (p, ok) => Events.Add("joined " + p.Type);
			Gameplay.OnReady += () => { Ready = true; Events.Add("ready"); };
			Gameplay.OnTurnBegin += p => { Events.Add("turn " + p.Corner); if (Mine(p) && AutoPlay) Engine.After(RollDelay, () => Gameplay.actionRoll()); };
			Gameplay.OnDiceRolled += (p, i) => { Events.Add("rolled " + p.Corner + " " + p.DiceRolls[i]); if (Mine(p) && AutoPlay && !p.CanRoll) Play(p); };
			Gameplay.OnMoveToken += OnMove;
			Gameplay.OnKillToken += (a, at, v, vt) => Events.Add("kill " + a.Corner + " " + v.Corner);
			Gameplay.OnTokenJoined += (p, a, b) => Events.Add("joint " + p.Corner);
			Gameplay.OnTokenHome += (p, t) => Events.Add("home " + p.Corner + " " + t);
			Gameplay.OnTurnEnd += p => Events.Add("end " + p.Corner);
			Gameplay.OnBotDone += bot =>
			{
				if (Gameplay.CurrentTurnPlayer == bot && (!bot.CanRoll || bot.IsKicked) && (!bot.HasRolls || !Gameplay.isMoveAvailable(bot)))
					Gameplay.actionTurnComplete();
			};
			Gameplay.OnPlayerRanked += (p, rank, reward) =>
			{
				Ranks.Add((p, rank, reward));
				Events.Add("ranked " + p.Corner + " " + rank);
				// As GameController does: this device's player who is ranked leaves the table, except in a same-device game.
				if (p.Id == Gameplay.LocalPlayer.Id && Game.Instance.CurrentGameType != Game.GameType.Local && !Ended) { Ended = true; Gameplay.shutdown(); }
			};
			Gameplay.OnEndGame += () => { Ended = true; Events.Add("endgame"); Gameplay.shutdown(); };
		}

		/// <summary>Logs in this device's account and prepares the engine, as Game's start-up does.</summary>
		public static void Prepare(Game.GameType session)
		{
			// The match engine reads the session from Game; without the screens, Game itself does not start.
			new UnityEngine.GameObject("Game").AddComponent<Game>().enabled = false;
			ReturnCode? login = null;
			AccountManager.login(AccountType.GUEST, code => login = code);
			Assert.True(Engine.RunUntil(() => login != null, 30));
			Assert.Equal(ReturnCode.OK, login);
			Game.Instance.CurrentGameType = session;
			GameplayManager.initializeGlobal();
		}

		public bool Mine(Player p) { return p.Id == Gameplay.LocalPlayer.Id || p.Type == PlayerType.Native; }

		public void Play(Player p)
		{
			if (p.HasRolls && Gameplay.isMoveAvailable(p)) GenericHelpers.performBestMove(Gameplay, p);
			else Gameplay.actionTurnComplete();
		}

		private void OnMove(Player p, int token)
		{
			Events.Add("move " + p.Corner + " " + token + " " + p.Tokens[token]);
			bool killed = false;
			if (Gameplay.LocalPlayer.IsMaster)
				foreach (Player victim in Gameplay.Players.Where(v => v.Corner != p.Corner))
					for (int k = 0; k < 4; k++)
						if (isOnSameCell(p, token, victim, k) && !Gameplay.isTokenOnStaticSafe(victim, k)) killed |= Gameplay.actionTryKill(p, First(p, token), victim, First(victim, k));
			// As on the board, a capture continues the turn: the master gives it back to the killer.
			if (killed) return;
			if (Mine(p) && AutoPlay && Gameplay.CurrentTurnPlayer == p && !p.CanRoll && (!p.HasRolls || !Gameplay.isMoveAvailable(p)))
				Gameplay.actionTurnComplete();
			else if (Mine(p) && AutoPlay && Gameplay.CurrentTurnPlayer == p && !p.CanRoll) Play(p);
		}

		/// <summary>A joint's pawns are named by its First token, as GameController names them.</summary>
		private int First(Player p, int token)
		{
			JointToken joint = Gameplay.getJointTokenFor(p, token);
			return joint.isValid() ? joint.First : token;
		}

		public static int Cell(Player p, int position)
		{
			if (position < Constants.LocationPathBegin || position > Constants.LocationPathEnd) return -1;
			return (position - 1 + 13 * ((int)p.Corner - 1)) % 52;
		}

		public bool isOnSameCell(Player aPlayerOne, int aTokenOne, Player aPlayerTwo, int aTokenTwo)
		{
			int cell = Cell(aPlayerOne, aPlayerOne.Tokens[aTokenOne]);
			return cell >= 0 && cell == Cell(aPlayerTwo, aPlayerTwo.Tokens[aTokenTwo]);
		}

		public bool isBlockedByJointToken(Player aPlayer, int aToken, int aNewPosition)
		{
			for (int pos = aPlayer.Tokens[aToken] + 1; pos <= aNewPosition; pos++)
				foreach (Player other in Gameplay.Players.Where(o => o.Corner != aPlayer.Corner))
					foreach (JointToken joint in other.JointTokens.Where(j => j.isValid()))
						if (Cell(aPlayer, pos) >= 0 && Cell(aPlayer, pos) == Cell(other, other.Tokens[joint.First])) return true;
			return false;
		}

		public bool canKillToken(Player aPlayerAttaker, int aTokenAttaker, Player aPlayerTarget, int aTokenTarget, int aNewPosition)
		{
			int cell = Cell(aPlayerAttaker, aNewPosition);
			return cell >= 0 && cell == Cell(aPlayerTarget, aPlayerTarget.Tokens[aTokenTarget]) && !Gameplay.isTokenOnStaticSafe(aPlayerTarget, aTokenTarget)
				&& (Gameplay.getJointTokenIndexFor(aPlayerTarget, aTokenTarget) < 0 || Gameplay.getJointTokenIndexFor(aPlayerAttaker, aTokenAttaker) >= 0);
		}

		/// <summary>Connects and seats bots (or same-device players) one at a time, until the first turn.</summary>
		public void Seat(int bots, params string[] natives)
		{
			Gameplay.initialize();
			Assert.True(Engine.RunUntil(() => Initialized, 30), string.Join("\n", Events));
			foreach (string name in natives) { int n = Gameplay.Players.Count; Gameplay.addNativePlayer(name); Assert.True(Engine.RunUntil(() => Gameplay.Players.Count > n, 30)); }
			for (int i = 0; i < bots; i++) { int n = Gameplay.Players.Count; Gameplay.addBot(); Assert.True(Engine.RunUntil(() => Gameplay.Players.Count > n, 30)); }
			Assert.True(Engine.RunUntil(() => Ready && Gameplay.CurrentTurnPlayer != null, 30), string.Join("\n", Events));
		}

		public void PlayToTheEnd(int bots, float maxSeconds = 5000, params string[] natives)
		{
			Seat(bots, natives);
			Assert.True(Engine.RunUntil(() => Ended, maxSeconds), string.Join("\n", Events.Skip(Events.Count - 40)));
		}

		/// <summary>The next dice the master rolls (the engine's own bias towards a 6 follows them too).</summary>
		public void Dice(params int[] rolls) { Dice(Gameplay, rolls); }

		/// <summary>The next dice that this device's engine rolls.</summary>
		public static void Dice(GameplayManager gameplay, params int[] rolls)
		{
			ScriptedDice dice = new ScriptedDice();
			foreach (int r in rolls) dice.Rolls.Enqueue(r);
			typeof(GameplayManager).GetField("_rng", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gameplay, dice);
		}

		/// <summary>Each roll (the engine draws 1 to 6 first) takes the next scripted face; the engine's
		/// redraws of that roll keep it.</summary>
		private class ScriptedDice : System.Random
		{
			public readonly Queue<int> Rolls = new Queue<int>();
			private int m_face;

			public override int Next(int minValue, int maxValue)
			{
				if (maxValue == 7) m_face = Rolls.Count > 0 ? Rolls.Dequeue() : 0;
				if (m_face == 0) return base.Next(minValue, maxValue);
				if (maxValue == 101) return m_face == 6 ? 1 : 99;
				return m_face;
			}
		}

		public Player Local { get { return Gameplay.LocalPlayer; } }
		public Player Other { get { return Gameplay.Players.First(p => p.Corner != Local.Corner); } }

		/// <summary>Puts tokens where a test wants them and lets the writes reach everyone.</summary>
		public void Place(Player p, params int[] tokens)
		{
			p.Tokens = tokens;
			Engine.Run(0.2f);
		}
	}
}
