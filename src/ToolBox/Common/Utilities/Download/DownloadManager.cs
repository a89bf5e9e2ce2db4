/*
 * Wraps a BestHTTP GET in one call that reports a Download, either with the body or with a reason
 * for failing. A URL that does not parse is reported at once, before get returns. Otherwise the
 * request's callback runs later and picks success or error from the response.
 */
using System;
using BestHTTP;
using UnityEngine;

using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Common.Utilities
{
	/// <summary>
	/// One finished HTTP GET: its URL and the body as text or as a texture.
	/// </summary>
	public class Download
	{
		/// <summary>
		/// The value is cast to int for BestHTTP, so Lowest is 0 and Highest is 4.
		/// </summary>
		public enum Priority
		{
			Lowest,
			Low,
			Normal,
			High,
			Highest
		}

		public string URL { get; private set; }
		public string Group { get; private set; }
		public byte[] Data { get; private set; }

		public string AsString
		{
			get { return Data == null ? null : System.Text.Encoding.UTF8.GetString(Data); }
		}

		/// <summary>
		/// Each read builds a new texture. LoadImage replaces the 2x2 placeholder size with the
		/// image's own size.
		/// </summary>
		public Texture2D AsTexture
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(Data);
				texture.name = URL;
				return texture;
			}
		}

		public Download(string aURL, string aGroup, byte[] aData)
		{
			URL = aURL;
			Group = aGroup;
			Data = aData;
		}
	}

	/// <summary>
	/// HTTP GETs that end in exactly one callback: success with the body, or error with a reason.
	/// </summary>
	public static class DownloadManager
	{
		public static void get(string aURL, Download.Priority aPriority, string aGroup, Action<Download> aOnSuccess, Action<Download, string> aOnError, Action<Download, float> aOnProgress = null)
		{
			Download download = new Download(aURL, aGroup, null);
			Uri uri;
			// Any error callback receives a Download whose Data is null.
			if(!Uri.TryCreate(aURL, UriKind.Absolute, out uri))
			{
				Log.Error("DOWNLOAD: Bad URL => {0}", aURL);
				if(aOnError != null) aOnError(download, "Bad URL");
				return;
			}

			HTTPRequest req = new HTTPRequest(uri);
			req.Priority = (int)aPriority;
			req.Callback = (aRequest, aResponse) => {
				// Only status 200 counts as success, so other 2xx codes such as 204 take the error
				// path.
				if(aResponse == null || aResponse.StatusCode != 200)
				{
					// The reason is the exception message, "No response", or the code and message,
					// e.g. "404 Not Found".
					string error = aResponse == null ? (aRequest.Exception != null ? aRequest.Exception.Message : "No response") : aResponse.StatusCode + " " + aResponse.Message;
					Log.Warning("DOWNLOAD: {0} => {1}", aURL, error);
					if(aOnError != null) aOnError(download, error);
					return;
				}

				download = new Download(aURL, aGroup, aResponse.Data);
				// Progress is reported only once, as 1, just before success.
				if(aOnProgress != null) aOnProgress(download, 1f);
				if(aOnSuccess != null) aOnSuccess(download);
			};
			req.Send();
		}
	}
}
