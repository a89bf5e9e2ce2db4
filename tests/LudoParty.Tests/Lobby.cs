using System.Linq;
using LudoHost;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	/// <summary>The main scene, started as the host starts it, driven by the host's typed commands.</summary>
	public abstract class Lobby : Online
	{
		protected Commands Host;

		protected void StartApp()
		{
			// A start of the app begins with an empty back-key stack, as a new process does.
			((System.Collections.IList)typeof(GaltaRio.LudoParty.Game).Assembly.GetType("GaltaRio.LudoParty.UI.BackButtonHandler")
				.GetField("m_WidgetList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
			Host = new Commands(Scene.Load("main"));
			Engine.Run(3);
		}

		protected void Do(params string[] lines)
		{
			foreach (string line in lines) Host.Run(line);
		}

		protected static string Shown { get { return Commands.Screen(); } }

		/// <summary>Lets game time pass until the screen print shows the text.</summary>
		protected static void Until(string text, float maxSeconds = 30)
		{
			Assert.True(Engine.RunUntil(() => Commands.Screen().Contains(text), maxSeconds), text + " not shown:\n" + Commands.Screen());
		}

		/// <summary>A tap on the first shown, working control bound to that handler (and argument).</summary>
		protected static bool Tap(string method, object arg = null)
		{
			UnityEngine.UI.Button button = Commands.Shown<UnityEngine.UI.Button>().FirstOrDefault(b => b.IsInteractable() && b.onClick.GetPersistentEventCount() > 0
				&& b.onClick.GetPersistentMethodName(0) == method && (arg == null || Equals(b.onClick.GetPersistentArgument(0), arg)));
			return button != null && button.Tap();
		}

		/// <summary>Plays this phone's seats as a player taps: the dice when they can roll, then a pawn and its move.</summary>
		protected static void PlayMyTurns(System.Func<bool> done, float maxSeconds = 3000)
		{
			Assert.True(Engine.RunUntil(() =>
			{
				// As a player does, it waits while the board draws its queued events (a capture's animation).
				if (!BoardBusy && !Tap("OnClickRollDice") && Tap("OnClick")) Tap("OnSelectDice", 0);
				Engine.Run(0.5f);
				return done();
			}, maxSeconds), Commands.Screen());
		}

		private static bool BoardBusy
		{
			get { return (bool)typeof(GaltaRio.LudoParty.GameController).GetField("_processingEventQue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<GaltaRio.LudoParty.GameController>()); }
		}

		protected void LogIn(string handler = "LoginScreenUI.OnClickGuestLogin")
		{
			StartApp();
			Do("press " + handler);
			Until("[MainMenuUI]");
		}
	}
}
