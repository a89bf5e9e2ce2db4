using System.IO;
using StandIn.Server;
using StandIn.Services;

namespace LudoParty.Tests
{
	/// <summary>A world with the stand-in server hosted in the test process on a free port.</summary>
	public abstract class Online : World
	{
		protected readonly StandInServer Server;

		protected Online()
		{
			Server = new StandInServer(0, Path.Combine(DataFolder, "server.json")).Start();
			StandInConnection.ServerUrl = Server.BaseUrl;
		}

		/// <summary>The next start of the app is on another phone.</summary>
		protected void SwitchDevice(string device)
		{
			UnityEngine.StandIn.Settings.DeviceName = device;
			Restart();
		}

		public override void Dispose()
		{
			base.Dispose();
			Server.Dispose();
		}
	}
}
