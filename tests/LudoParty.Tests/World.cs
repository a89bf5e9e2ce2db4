using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LudoParty.Tests
{
	/// <summary>Each test starts a fresh simulated world on its own device folder.</summary>
	public abstract class World : IDisposable
	{
		protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "ludo-tests", Guid.NewGuid().ToString("N"));

		protected World()
		{
			Settings.DataFolder = DataFolder;
			Settings.DeviceName = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			UnityEngine.Debug.Sink = (type, text) => { if (Environment.GetEnvironmentVariable("LUDO_TEST_LOG") != null) File.AppendAllText(Environment.GetEnvironmentVariable("LUDO_TEST_LOG"), type + " " + text + "\n"); };
			Engine.Reset();
		}

		/// <summary>Quits and starts again on the same device, as a restart of the app does.</summary>
		protected void Restart()
		{
			Engine.Quit();
			Engine.Reset();
		}

		public virtual void Dispose()
		{
			Engine.Reset();
			try { Directory.Delete(DataFolder, true); } catch (IOException) {}
		}
	}
}
