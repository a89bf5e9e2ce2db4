// Shared by the client-side stand-ins: where the stand-in server is, and JSON calls to it whose
// answers run on the main thread from the frame loop.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace StandIn.Services
{
	public static class StandInConnection
	{
		/// <summary>The stand-in server's address (setting LUDO_SERVER).</summary>
		public static string ServerUrl = Environment.GetEnvironmentVariable("LUDO_SERVER") ?? "http://127.0.0.1:7870";

		public static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private static volatile bool s_offline;

		/// <summary>
		/// The device's network (the host's "network off|on"): off breaks every open game-server
		/// connection, and no request or connection gets through until it is on again.
		/// </summary>
		public static bool Offline
		{
			get { return s_offline; }
			set { s_offline = value; if (value) ExitGames.Client.Photon.LoadBalancing.PhotonLink.DropAll(); }
		}

		/// <summary>The request, or a failed one while the network is off.</summary>
		internal static Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage msg)
		{
			return s_offline ? Task.FromException<HttpResponseMessage>(new HttpRequestException("The network is off")) : client.SendAsync(msg);
		}

		/// <summary>
		/// POSTs body as JSON to ServerUrl + path; onDone(status, responseText) runs on the main thread
		/// (status 0 when the server could not be reached). The simulated clock waits for the answer.
		/// </summary>
		public static void Post(string path, object body, Action<int, string> onDone, string sessionTicket = null)
		{
			string json = body is string s ? s : JsonConvert.SerializeObject(body);
			HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, ServerUrl + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
			if (sessionTicket != null) msg.Headers.Add("X-Authentication", sessionTicket);
			Send(msg, onDone);
		}

		public static void Send(HttpRequestMessage msg, Action<int, string> onDone)
		{
			Engine.BeginIO();
			SendAsync(Http, msg).ContinueWith(t =>
			{
				int status = 0;
				string text;
				try
				{
					HttpResponseMessage r = t.Result;
					status = (int)r.StatusCode;
					text = r.Content.ReadAsStringAsync().Result;
				}
				catch (Exception e) { text = (e.InnerException ?? e).Message; }
				Engine.EndIO(() => onDone?.Invoke(status, text));
			});
		}
	}
}
