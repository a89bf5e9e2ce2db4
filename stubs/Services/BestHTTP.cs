// Stand-in for the BestHTTP library (HTTPRequest, HTTPResponse): real HTTP through HttpClient, the callback on
// the main thread; requests to *.playfabapi.com, backend.example and the Geo-IP host freegeoip.net go to the
// stand-in server instead, and so do the avatar images of cdn.example and graph.facebook.com (blank placeholders there).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using StandIn.Services;
using UnityEngine.StandIn;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPResponse
	{
		public int StatusCode;
		public string Message;
		public byte[] Data;
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
	}

	public class HTTPRequest
	{
		private static readonly HttpClient s_http = new HttpClient(new SocketsHttpHandler { AutomaticDecompression = DecompressionMethods.All }) { Timeout = TimeSpan.FromSeconds(30) };
		private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private readonly Uri m_uri;
		public HTTPMethods MethodType = HTTPMethods.Get;
		public bool DisableCache;
		public int Priority;
		public byte[] RawData;
		public OnRequestFinishedDelegate Callback;
		public Exception Exception;

		public HTTPRequest(Uri uri) { m_uri = uri; }

		public void SetHeader(string name, string value) { m_headers[name] = value; }

		/// <summary>The stand-in server answers for the PlayFab API host, the game's own backend and the Geo-IP host.</summary>
		private Uri Target()
		{
			if (m_uri.Host.EndsWith(".playfabapi.com", StringComparison.OrdinalIgnoreCase)) return new Uri(StandInConnection.ServerUrl + "/playfab" + m_uri.PathAndQuery);
			if (m_uri.Host.Equals("backend.example", StringComparison.OrdinalIgnoreCase)) return new Uri(StandInConnection.ServerUrl + "/backend" + m_uri.PathAndQuery);
			if (m_uri.Host.Equals("freegeoip.net", StringComparison.OrdinalIgnoreCase)) return new Uri(StandInConnection.ServerUrl + "/geoip" + m_uri.PathAndQuery);
			if (m_uri.Host.Equals("cdn.example", StringComparison.OrdinalIgnoreCase) || m_uri.Host.Equals("graph.facebook.com", StringComparison.OrdinalIgnoreCase))
				return new Uri(StandInConnection.ServerUrl + "/images/" + m_uri.Host + m_uri.PathAndQuery);
			return m_uri;
		}

		public void Send()
		{
			HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Target());
			if (RawData != null) msg.Content = new ByteArrayContent(RawData);
			foreach (KeyValuePair<string, string> h in m_headers)
				if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
			Engine.BeginIO();
			StandInConnection.SendAsync(s_http, msg).ContinueWith(t =>
			{
				HTTPResponse response = null;
				Exception error = null;
				try
				{
					HttpResponseMessage r = t.Result;
					response = new HTTPResponse { StatusCode = (int)r.StatusCode, Message = r.ReasonPhrase, Data = r.Content.ReadAsByteArrayAsync().Result };
				}
				catch (Exception e) { error = e.InnerException ?? e; }
				Engine.EndIO(() => { Exception = error; Callback?.Invoke(this, response); });
			});
		}
	}
}
