// Stand-in server for the online services (PlayFab, Photon, Facebook, OneSignal and the game's own
// backend): one HTTP server (Kestrel) on 127.0.0.1, JSON in and out, state kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	/// <summary>A request as a handler sees it.</summary>
	public class Request
	{
		public string Path;
		public string Method;
		/// <summary>The caller's IP address.</summary>
		public string Address;
		public JObject Body = new JObject();
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string RawBody = "";
		public string Header(string name) { return Headers.TryGetValue(name, out string v) ? v : null; }
		public T As<T>() { return Body.ToObject<T>(); }
	}

	/// <summary>Thrown by a handler to answer with an HTTP error status and a message.</summary>
	public class ServerError : Exception
	{
		public readonly int Status;
		public ServerError(int status, string message) : base(message) { Status = status; }
	}

	/// <summary>The server state, kept in one JSON file: a section per service.</summary>
	public class Store
	{
		private readonly string m_file;
		private readonly JObject m_root;
		private readonly Dictionary<string, object> m_sections = new Dictionary<string, object>();

		public Store(string file)
		{
			m_file = file;
			m_root = file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
		}

		/// <summary>The live object of a section; change it under lock(store) and call Save.</summary>
		public T Section<T>(string name) where T : new()
		{
			lock (this)
			{
				if (!m_sections.TryGetValue(name, out object s))
				{
					s = m_root[name] != null ? m_root[name].ToObject<T>() : new T();
					m_sections[name] = s;
				}
				return (T)s;
			}
		}

		public void Save()
		{
			if (m_file == null) return;
			lock (this)
			{
				foreach (KeyValuePair<string, object> s in m_sections) m_root[s.Key] = JToken.FromObject(s.Value);
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(m_file)));
				File.WriteAllText(m_file + ".tmp", m_root.ToString(Formatting.Indented));
				File.Move(m_file + ".tmp", m_file, true);
			}
		}
	}

	public class StandInServer : IDisposable
	{
		public static readonly string DataFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");

		private WebApplication m_app;
		private readonly Dictionary<string, Func<Request, object>> m_routes = new Dictionary<string, Func<Request, object>>();
		public readonly int Port;
		public readonly Store Store;
		public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

		/// <summary>A server on that port (0 picks a free one), its state in stateFile (null keeps it in memory).</summary>
		public StandInServer(int port, string stateFile)
		{
			Port = port == 0 ? FreePort() : port;
			Store = new Store(stateFile);
			// Every service is a static class with Register(StandInServer) that maps its routes.
			foreach (Type t in typeof(StandInServer).Assembly.GetTypes().Where(t => t.IsAbstract && t.IsSealed).OrderBy(t => t.Name))
				t.GetMethod("Register", new[] { typeof(StandInServer) })?.Invoke(null, new object[] { this });
		}

		public static int FreePort()
		{
			System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int p = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}

		public void Map(string path, Func<Request, object> handler) { m_routes[path] = handler; }

		private readonly Dictionary<string, Func<WebSocket, Task>> m_sockets = new Dictionary<string, Func<WebSocket, Task>>();
		/// <summary>WebSocket connections on that path go to the handler, which keeps the connection until it returns.</summary>
		public void MapSocket(string path, Func<WebSocket, Task> handler) { m_sockets[path] = handler; }

		public StandInServer Start()
		{
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, Port));
			m_app = builder.Build();
			m_app.UseWebSockets();
			m_app.Run(Serve);
			m_app.StartAsync().GetAwaiter().GetResult();
			return this;
		}

		private async Task Serve(HttpContext ctx)
		{
			if (ctx.WebSockets.IsWebSocketRequest && m_sockets.TryGetValue(ctx.Request.Path, out Func<WebSocket, Task> socket))
			{
				await socket(await ctx.WebSockets.AcceptWebSocketAsync());
				return;
			}
			int status = 200;
			string body;
			byte[] raw = null;
			try
			{
				Request r = new Request { Path = ctx.Request.Path, Method = ctx.Request.Method, Address = ctx.Connection.RemoteIpAddress?.ToString() };
				foreach (KeyValuePair<string, StringValues> q in ctx.Request.Query) r.Query[q.Key] = q.Value;
				foreach (KeyValuePair<string, StringValues> h in ctx.Request.Headers) r.Headers[h.Key] = h.Value;
				using (StreamReader reader = new StreamReader(ctx.Request.Body, Encoding.UTF8)) r.RawBody = await reader.ReadToEndAsync();
				if (r.RawBody.TrimStart().StartsWith("{")) r.Body = JObject.Parse(r.RawBody);
				Func<Request, object> handler = Route(r.Path);
				if (handler == null) throw new ServerError(404, "no such endpoint: " + r.Path);
				object result = handler(r);
				raw = result as byte[];
				body = result is string s ? s : JsonConvert.SerializeObject(result);
			}
			catch (ServerError e) { status = e.Status; body = JsonConvert.SerializeObject(new { error = e.Message }); }
			catch (Exception e) { status = 500; body = JsonConvert.SerializeObject(new { error = e.Message }); }
			byte[] bytes = raw ?? Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = raw != null ? "application/octet-stream" : "application/json; charset=utf-8";
			ctx.Response.ContentLength = bytes.Length;
			await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
		}

		/// <summary>The exact path, else the longest mapped prefix ending in '/'.</summary>
		private Func<Request, object> Route(string path)
		{
			if (m_routes.TryGetValue(path, out Func<Request, object> h)) return h;
			return m_routes.Where(kv => kv.Key.EndsWith("/") && path.StartsWith(kv.Key)).OrderByDescending(kv => kv.Key.Length).Select(kv => kv.Value).FirstOrDefault();
		}

		/// <summary>Waits until the host is told to stop: Ctrl+C or SIGTERM.</summary>
		public void WaitForShutdown() { m_app.WaitForShutdown(); }

		public void Dispose()
		{
			m_app?.StopAsync().GetAwaiter().GetResult();
		}
	}
}
