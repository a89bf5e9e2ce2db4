using System.Linq;
using LudoHost;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	/// <summary>The main scene, started as the host starts it, driven by the host's typed commands.</summary>
	public abstract class Lobby : Online
	{
		protected Commands Commands;

		protected void StartApp()
		{
			// A start of the app begins with an empty back-key stack, as a new process does.
			((System.Collections.IList)typeof(GaltaRio.LudoParty.Game).Assembly.GetType("GaltaRio.LudoParty.UI.BackButtonHandler")
				.GetField("m_WidgetList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
			Commands = new Commands(Scene.Load("main"));
			Engine.Run(3);
		}

		protected void Do(params string[] lines)
		{
			foreach (string line in lines) Commands.Run(line);
		}

		protected static string Shown { get { return Commands.Screen(); } }

		/// <summary>Lets game time pass until the screen print shows the text.</summary>
		protected static void Until(string text, float maxSeconds = 30)
		{
			Assert.True(Engine.RunUntil(() => Commands.Screen().Contains(text), maxSeconds), text + " not shown:\n" + Commands.Screen());
		}

		protected void LogIn(string handler = "LoginScreenUI.OnClickGuestLogin")
		{
			StartApp();
			Do("press " + handler);
			Until("[MainMenuUI]");
		}
	}
}
