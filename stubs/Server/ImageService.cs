// Stand-in for the image hosts the game downloads avatars and flags from: every picture is the same
// blank placeholder PNG.
using System;

namespace StandIn.Server
{
	public static class ImageService
	{
		/// <summary>A 1x1 transparent PNG.</summary>
		public static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		public static void Register(StandInServer server)
		{
			server.Map("/images/", r => Blank);
		}
	}
}
