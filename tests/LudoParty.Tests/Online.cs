using StandIn.Server;
using StandIn.Services;

namespace LudoParty.Tests
{
	/// <summary>
	/// A world with the stand-in server hosted in the test process. The server lives as long as the
	/// process, as the real services do; each test is a phone of its own.
	/// </summary>
	public abstract class Online : World
	{
		protected static readonly StandInServer Server = new StandInServer(0, null).Start();

		protected Online()
		{
			StandInConnection.ServerUrl = Server.BaseUrl;
		}

		/// <summary>The next start of the app is on another phone.</summary>
		protected void SwitchDevice(string device)
		{
			UnityEngine.StandIn.Settings.DeviceName = device + "-" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
			Restart();
		}
	}
}
