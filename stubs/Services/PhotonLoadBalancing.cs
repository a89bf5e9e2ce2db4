// Stand-in for Photon LoadBalancing (ExitGames.Client.Photon.LoadBalancing, the v4-era API the match engine calls):
// the client talks to the stand-in server's Photon service over one WebSocket and dispatches what arrives only
// inside Service(), in arrival order; operations hold the simulated clock until the server has answered them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn.Services;
using UnityEngine.StandIn;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum ClientState { Disconnected, ConnectingToMasterserver, Authenticating, ConnectedToMaster, JoinedLobby, Joining, Joined, Disconnecting }
	public enum ServerConnection { MasterServer, GameServer }
	public enum CustomAuthenticationType : byte { Custom }
	public enum LobbyType : byte { Default }
	public enum MatchmakingMode : byte { FillRoom }
	public enum ReceiverGroup : byte { Others, All, MasterClient }

	// The numbers are the stand-in's own; stubs/Server/PhotonService.cs uses the same.
	public static class OperationCode
	{
		public const byte Authenticate = 1, JoinLobby = 2, CreateGame = 3, JoinGame = 4, JoinRandomGame = 5, SetProperties = 6, RaiseEvent = 7;
		internal const byte Leave = 8;
	}
	public static class EventCode { public const byte Join = 255, Leave = 254, PropertiesChanged = 253; }
	public static class ParameterCode { public const byte ActorNr = 254, PlayerProperties = 249, TargetActorNr = 253, Properties = 251, MasterClientId = 203, IsInactive = 233; }
	public static class ActorProperties { public const byte UserId = 253, NickName = 255; }

	public class AuthenticationValues
	{
		public AuthenticationValues(string userId) { UserId = userId; }
		/// <summary>When set, the server refuses an authentication whose checked user differs.</summary>
		public string UserId { get; set; }
		public CustomAuthenticationType AuthType { get; set; }
		public string AuthGetParameters { get; set; }
		public void AddAuthParameter(string key, string value)
		{
			AuthGetParameters = (string.IsNullOrEmpty(AuthGetParameters) ? "" : AuthGetParameters + "&") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
		}
	}

	public class RoomOptions
	{
		public bool CheckUserOnJoin;
		public bool IsOpen = true;
		public bool IsVisible = true;
		public byte MaxPlayers;
		public bool PublishUserId;
		public int PlayerTtl;
		public int EmptyRoomTtl;
		public Hashtable CustomRoomProperties;
		public string[] CustomRoomPropertiesForLobby;
	}

	/// <summary>Only default lobbies exist here: a lobby is its name.</summary>
	public class TypedLobby
	{
		public readonly string Name;
		public TypedLobby(string name, LobbyType type) { Name = name; }
	}

	/// <summary>Webhooks are not rebuilt (DESIGN.md), so the flags go nowhere.</summary>
	public class WebFlags
	{
		public WebFlags(byte webhookFlags) {}
	}

	public class RaiseEventOptions
	{
		public ReceiverGroup Receivers;
		public int[] TargetActors;
		public WebFlags Flags;
	}

	/// <summary>An actor in the current room (or the local player before it joins one).</summary>
	public class Player
	{
		private readonly LoadBalancingClient m_client;
		internal Room m_room;

		internal Player(LoadBalancingClient client, bool isLocal) { m_client = client; IsLocal = isLocal; }

		public int ActorNumber { get; internal set; }
		public string UserId { get; internal set; }
		public string NickName { get; internal set; }
		public Hashtable CustomProperties { get; } = new Hashtable();
		public bool IsLocal { get; }
		public bool IsInactive { get; internal set; }
		public bool IsMasterClient { get { return m_room != null && m_room.MasterClientId == ActorNumber; } }

		/// <summary>In a room this is OpSetCustomPropertiesOfActor; before that the values wait here and go with the join.</summary>
		public void SetCustomProperties(Hashtable propertiesToSet)
		{
			if (m_room != null && m_room == m_client.CurrentRoom && m_client.State == ClientState.Joined) m_client.OpSetCustomPropertiesOfActor(ActorNumber, propertiesToSet);
			else foreach (KeyValuePair<object, object> kv in propertiesToSet) LoadBalancingClient.Put(CustomProperties, kv.Key, kv.Value);
		}
	}

	public class Room
	{
		internal Room(LoadBalancingClient client, string name) { LoadBalancingClient = client; Name = name; }

		public LoadBalancingClient LoadBalancingClient { get; }
		public string Name { get; }
		public Hashtable CustomProperties { get; } = new Hashtable();
		/// <summary>Every actor, the inactive ones (dropped, within PlayerTtl) included.</summary>
		public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
		public int PlayerCount { get { return Players.Count; } }
		public int MasterClientId { get; internal set; }
		public bool IsOpen { set { LoadBalancingClient.SetProperties(0, null, null, "open", value); } }
		public bool IsVisible { set { LoadBalancingClient.SetProperties(0, null, null, "visible", value); } }
		public Player GetPlayer(int id) { return Players.TryGetValue(id, out Player p) ? p : null; }
	}

	public class LoadBalancingClient
	{
		private PhotonLink m_link;
		private string m_region;
		private bool m_connected;
		private int m_request;
		// Own property writes not yet echoed by the server, per "actor/key": while one is pending, the local value
		// (written at once) stands and others' older writes to that key are not applied, so every client ends in the
		// server's order.
		private readonly Dictionary<string, int> m_pending = new Dictionary<string, int>();
		private readonly Dictionary<int, List<string>> m_writes = new Dictionary<int, List<string>>();

		public LoadBalancingClient(ConnectionProtocol protocol) { LocalPlayer = new Player(this, true); }

		public string AppId { get; set; }
		public string AppVersion { get; set; }
		public string UserId { get; set; }
		public string NickName { get { return LocalPlayer.NickName; } set { LocalPlayer.NickName = value; } }
		public AuthenticationValues AuthValues { get; set; }
		public ClientState State { get; private set; }
		public ServerConnection Server { get; private set; }
		public Player LocalPlayer { get; }
		/// <summary>Set on joining; kept (as last seen) after a disconnect.</summary>
		public Room CurrentRoom { get; private set; }
		public bool IsConnected { get { return m_connected; } }
		public bool IsConnectedAndReady { get { return m_connected && (State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby || State == ClientState.Joined); } }

		public virtual void DebugReturn(DebugLevel level, string message) {}

		public virtual void OnStatusChanged(StatusCode statusCode)
		{
			if (statusCode == StatusCode.Connect) return;
			State = ClientState.Disconnected;
			m_connected = false;
		}

		public virtual void OnOperationResponse(OperationResponse operationResponse)
		{
			bool ok = operationResponse.ReturnCode == 0;
			if (!ok) DebugReturn(DebugLevel.WARNING, operationResponse.ToString());
			JObject raw = operationResponse.Raw;
			switch (operationResponse.OperationCode)
			{
				case OperationCode.Authenticate:
					if (!ok) { Leave(); break; }
					UserId = LocalPlayer.UserId = (string)raw["user"];
					State = ClientState.ConnectedToMaster;
					Send(new JObject { ["op"] = OperationCode.JoinLobby });
					break;
				case OperationCode.JoinLobby:
					if (ok) State = ClientState.JoinedLobby;
					break;
				case OperationCode.CreateGame:
				case OperationCode.JoinGame:
				case OperationCode.JoinRandomGame:
					if (ok) Enter((JObject)raw["room"], (int)raw["actor"]);
					else State = ClientState.JoinedLobby;
					break;
				case OperationCode.SetProperties:
					if (m_writes.Remove((int)raw["i"], out List<string> keys) && !ok) foreach (string k in keys) Unpend(k);
					break;
			}
		}

		public virtual void OnEvent(EventData photonEvent)
		{
			Room r = CurrentRoom;
			if (r == null) return;
			switch (photonEvent.Code)
			{
				case EventCode.Join:
					Seat(r, (int)photonEvent[ParameterCode.ActorNr], (Hashtable)photonEvent[ParameterCode.PlayerProperties], false);
					r.MasterClientId = (int)photonEvent[ParameterCode.MasterClientId];
					break;
				case EventCode.Leave:
					int actor = (int)photonEvent[ParameterCode.ActorNr];
					if (!(bool)photonEvent[ParameterCode.IsInactive]) r.Players.Remove(actor);
					else if (r.GetPlayer(actor) != null) r.GetPlayer(actor).IsInactive = true;
					r.MasterClientId = (int)photonEvent[ParameterCode.MasterClientId];
					break;
				case EventCode.PropertiesChanged:
					int target = (int)photonEvent[ParameterCode.TargetActorNr];
					bool own = (int)photonEvent[ParameterCode.ActorNr] == LocalPlayer.ActorNumber;
					Hashtable into = target == 0 ? r.CustomProperties : r.GetPlayer(target)?.CustomProperties;
					foreach (KeyValuePair<object, object> kv in (Hashtable)photonEvent[ParameterCode.Properties])
					{
						string key = target + "/" + WireCodec.Encode(kv.Key).ToString(Formatting.None);
						if (own) Unpend(key);
						if (into != null && !m_pending.ContainsKey(key)) Put(into, kv.Key, kv.Value);
					}
					break;
			}
		}

		/// <summary>Connects to the stand-in server (setting LUDO_SERVER); apps, versions and regions are separate worlds there.</summary>
		public bool ConnectToRegionMaster(string region)
		{
			if (State != ClientState.Disconnected)
			{
				DebugReturn(DebugLevel.ERROR, "ConnectToRegionMaster: the client is " + State);
				return false;
			}
			Uri uri;
			try { uri = new Uri("ws" + StandInConnection.ServerUrl.TrimEnd('/').Substring(4) + "/photon"); }
			catch (Exception e) { DebugReturn(DebugLevel.ERROR, "bad server address: " + e.Message); return false; }
			m_region = region;
			State = ClientState.ConnectingToMasterserver;
			Server = ServerConnection.MasterServer;
			m_link = new PhotonLink(uri);
			return true;
		}

		public void Disconnect()
		{
			if (m_link == null || State == ClientState.Disconnected || State == ClientState.Disconnecting) return;
			State = ClientState.Disconnecting;
			Leave();
		}

		/// <summary>Dispatches, on the calling (main) thread, everything that has arrived.</summary>
		public void Service()
		{
			PhotonLink link = m_link;
			while (link != null && link == m_link && link.Inbox.TryDequeue(out JObject m)) Dispatch(m);
		}

		public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
		{
			RoomOptions o = roomOptions ?? new RoomOptions();
			return Join(new JObject
			{
				["op"] = OperationCode.CreateGame, ["room"] = roomName, ["lobby"] = typedLobby?.Name, ["max"] = o.MaxPlayers,
				["open"] = o.IsOpen, ["visible"] = o.IsVisible, ["checkUser"] = o.CheckUserOnJoin, ["publishUserId"] = o.PublishUserId,
				["playerTtl"] = o.PlayerTtl, ["emptyRoomTtl"] = o.EmptyRoomTtl, ["props"] = WireCodec.Encode(o.CustomRoomProperties ?? new Hashtable()),
				["lobbyProps"] = new JArray(o.CustomRoomPropertiesForLobby ?? new string[0]),
			});
		}

		public bool OpJoinRoom(string roomName) { return Join(new JObject { ["op"] = OperationCode.JoinGame, ["room"] = roomName }); }

		/// <summary>Takes back this user's actor (same number and properties) if it dropped less than PlayerTtl ago.</summary>
		public bool OpReJoinRoom(string roomName) { return Join(new JObject { ["op"] = OperationCode.JoinGame, ["room"] = roomName, ["rejoin"] = true }); }

		/// <summary>FillRoom: the oldest open, visible, not full room of that lobby whose lobby properties match. No SQL filters.</summary>
		public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
		{
			return Join(new JObject
			{
				["op"] = OperationCode.JoinRandomGame, ["lobby"] = typedLobby?.Name, ["max"] = expectedMaxPlayers,
				["expected"] = WireCodec.Encode(expectedCustomRoomProperties ?? new Hashtable()),
			});
		}

		public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
		{
			if (State != ClientState.Joined)
			{
				DebugReturn(DebugLevel.ERROR, "OpRaiseEvent " + eventCode + ": not in a room");
				return false;
			}
			RaiseEventOptions o = raiseEventOptions ?? new RaiseEventOptions();
			return Send(new JObject
			{
				["op"] = OperationCode.RaiseEvent, ["code"] = eventCode, ["data"] = WireCodec.Encode(customEventContent),
				["receivers"] = (int)o.Receivers, ["targets"] = o.TargetActors == null ? null : new JArray(o.TargetActors),
			});
		}

		public bool OpSetCustomPropertiesOfActor(int actorNr, Hashtable actorProperties, Hashtable expectedProperties = null, WebFlags webflags = null)
		{
			return SetProperties(actorNr, actorProperties, expectedProperties, null, false);
		}

		public bool OpSetCustomPropertiesOfRoom(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webflags = null)
		{
			return SetProperties(0, propertiesToSet, expectedProperties, null, false);
		}

		// ---- internals ----

		internal static void Put(Hashtable into, object key, object value)
		{
			if (value == null) into.Remove(key); else into[key] = value;
		}

		/// <summary>Actor 0 is the room. Without expected values the write shows here at once; with them, when the server agrees.</summary>
		internal bool SetProperties(int target, Hashtable props, Hashtable expected, string flag, bool flagValue)
		{
			if (State != ClientState.Joined)
			{
				DebugReturn(DebugLevel.ERROR, "properties of " + (target == 0 ? "the room" : "actor " + target) + " not set: not in a room");
				return false;
			}
			JToken encoded = props == null ? null : WireCodec.Encode(props);
			JObject m = new JObject { ["op"] = OperationCode.SetProperties, ["actor"] = target, ["props"] = encoded, ["expected"] = expected == null ? null : WireCodec.Encode(expected) };
			if (flag != null) m[flag] = flagValue;
			if (!Send(m)) return false;
			if (encoded == null || expected != null) return true;
			Hashtable into = target == 0 ? CurrentRoom.CustomProperties : CurrentRoom.GetPlayer(target)?.CustomProperties;
			List<string> keys = new List<string>();
			foreach (JArray pair in encoded["v"])
			{
				string key = target + "/" + pair[0].ToString(Formatting.None);
				keys.Add(key);
				m_pending[key] = m_pending.TryGetValue(key, out int n) ? n + 1 : 1;
				if (into != null) Put(into, WireCodec.Decode(pair[0]), WireCodec.Decode(pair[1]));
			}
			m_writes[(int)m["i"]] = keys;
			return true;
		}

		private void Unpend(string key)
		{
			if (!m_pending.TryGetValue(key, out int n)) return;
			if (n <= 1) m_pending.Remove(key); else m_pending[key] = n - 1;
		}

		private bool Join(JObject m)
		{
			if (State != ClientState.JoinedLobby && State != ClientState.ConnectedToMaster)
			{
				DebugReturn(DebugLevel.ERROR, "cannot join a room while " + State);
				return false;
			}
			m["nick"] = LocalPlayer.NickName;
			m["actorProps"] = WireCodec.Encode(LocalPlayer.CustomProperties);
			if (!Send(m)) return false;
			State = ClientState.Joining;
			return true;
		}

		private void Enter(JObject room, int actor)
		{
			Room r = new Room(this, (string)room["name"]) { MasterClientId = (int)room["master"] };
			foreach (KeyValuePair<object, object> kv in (Hashtable)WireCodec.Decode(room["props"])) r.CustomProperties[kv.Key] = kv.Value;
			LocalPlayer.ActorNumber = actor;
			foreach (JObject a in room["actors"]) Seat(r, (int)a["nr"], (Hashtable)WireCodec.Decode(a["props"]), (bool)a["inactive"]);
			m_pending.Clear();
			m_writes.Clear();
			CurrentRoom = r;
			State = ClientState.Joined;
			Server = ServerConnection.GameServer;
		}

		/// <summary>Puts an actor into the room as the server describes it (byte keys 253/255 are its user id and nickname).</summary>
		private void Seat(Room r, int nr, Hashtable props, bool inactive)
		{
			Player p = r.GetPlayer(nr) ?? (nr == LocalPlayer.ActorNumber ? LocalPlayer : new Player(this, false));
			p.ActorNumber = nr;
			p.m_room = r;
			p.IsInactive = inactive;
			p.CustomProperties.Clear();
			foreach (KeyValuePair<object, object> kv in props)
			{
				if (kv.Key is byte b) { if (b == ActorProperties.UserId) p.UserId = (string)kv.Value; else if (b == ActorProperties.NickName) p.NickName = (string)kv.Value; }
				else p.CustomProperties[kv.Key] = kv.Value;
			}
			r.Players[nr] = p;
		}

		private void Leave()
		{
			m_link.Closing = true;
			if (m_link.Session == null || !m_link.Send(new JObject { ["op"] = OperationCode.Leave })) m_link.Socket.Abort();
		}

		private bool Send(JObject m)
		{
			m["i"] = ++m_request;
			if (m_link != null && m_link.Session != null && m_link.Send(m)) return true;
			DebugReturn(DebugLevel.ERROR, "operation " + m["op"] + " not sent: not connected");
			return false;
		}

		private void Dispatch(JObject m)
		{
			if (m["status"] != null) { OnStatusChanged((StatusCode)(int)m["status"]); return; }
			if (m["hello"] != null)
			{
				if (State == ClientState.Disconnecting) return;
				m_connected = true;
				OnStatusChanged(StatusCode.Connect);
				State = ClientState.Authenticating;
				Send(new JObject
				{
					["op"] = OperationCode.Authenticate, ["app"] = AppId, ["version"] = AppVersion, ["region"] = m_region, ["user"] = AuthValues?.UserId,
					["auth"] = AuthValues == null ? null : (int?)AuthValues.AuthType, ["params"] = AuthValues?.AuthGetParameters,
				});
				return;
			}
			if (m["ev"] != null)
			{
				EventData e = new EventData { Code = (byte)m["ev"] };
				try { foreach (JProperty p in ((JObject)m["p"]).Properties()) e.Parameters[byte.Parse(p.Name)] = WireCodec.Decode(p.Value); }
				catch (Exception x) { DebugReturn(DebugLevel.ERROR, "event " + e.Code + " dropped: " + x.Message); return; }
				OnEvent(e);
				return;
			}
			if ((byte)m["op"] != OperationCode.Leave)
				OnOperationResponse(new OperationResponse { OperationCode = (byte)m["op"], ReturnCode = (short)m["rc"], DebugMessage = (string)m["dm"], Raw = m });
		}
	}

	/// <summary>
	/// One WebSocket to the server's Photon service. Client to server: {"op", "i", ...} (one per operation). Server to
	/// client, numbered "n" 1, 2, ... on this socket: {"hello": session} first, then responses {"op", "i", "rc", "dm",
	/// "u", "w", ...} and events {"ev", "p": {parameter code: typed value}}. A response releases its hold on the clock
	/// once message "u" (the last one its operation sent here) has arrived, and only after every client of this process
	/// named in "w" [[session, n], ...] has received its message n, so that what an operation caused here is queued
	/// before simulated time moves on.
	/// </summary>
	internal class PhotonLink
	{
		private static readonly ConcurrentDictionary<string, PhotonLink> s_open = new ConcurrentDictionary<string, PhotonLink>();
		private static readonly Action Nothing = () => {};
		// Small messages go out at once (no Nagle delay), as a real-time game client sends them.
		private static readonly HttpMessageInvoker s_invoker = new HttpMessageInvoker(new SocketsHttpHandler
		{
			ConnectCallback = async (context, token) =>
			{
				Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
				await socket.ConnectAsync(context.DnsEndPoint, token);
				return new NetworkStream(socket, true);
			}
		});

		public readonly ClientWebSocket Socket = new ClientWebSocket();
		public readonly ConcurrentQueue<JObject> Inbox = new ConcurrentQueue<JObject>();
		public volatile string Session;
		public volatile bool Closing;
		private volatile bool m_closed;
		private long m_received;
		private int m_awaiting = 1; // the connect, answered by the hello
		private readonly List<long> m_until = new List<long>();
		private Task m_tail = Task.CompletedTask;

		public PhotonLink(Uri uri)
		{
			Engine.BeginIO();
			Task.Run(() => Run(uri));
		}

		/// <summary>Breaks every open connection of this process, as a network that goes away does.</summary>
		public static void DropAll()
		{
			foreach (PhotonLink link in s_open.Values) link.Socket.Abort();
		}

		public bool Send(JObject message)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
			lock (this)
			{
				if (m_closed) return false;
				m_awaiting++;
				Engine.BeginIO();
				m_tail = m_tail.ContinueWith(_ =>
				{
					try { Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult(); }
					catch (Exception) { Socket.Abort(); }
				});
			}
			return true;
		}

		private async Task Run(Uri uri)
		{
			StatusCode end = StatusCode.Disconnect;
			try
			{
				if (StandInConnection.Offline) throw new WebSocketException("The network is off");
				await Socket.ConnectAsync(uri, s_invoker, CancellationToken.None);
				byte[] buffer = new byte[1 << 16];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult r = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						if (!Closing) end = StatusCode.DisconnectByServerLogic;
						await Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
						break;
					}
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage) continue;
					JToken frame = JToken.Parse(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					foreach (JObject m in frame is JArray batch ? System.Linq.Enumerable.ToArray(batch.Children<JObject>()) : new[] { (JObject)frame }) Arrived(m);
					message.SetLength(0);
				}
			}
			catch (Exception)
			{
				if (!Closing) end = Session == null ? StatusCode.ExceptionOnConnect : StatusCode.TimeoutDisconnect;
			}
			if (Session != null) s_open.TryRemove(Session, out _);
			if (end != StatusCode.Disconnect) Inbox.Enqueue(new JObject { ["status"] = (int)end });
			Inbox.Enqueue(new JObject { ["status"] = (int)StatusCode.Disconnect });
			lock (this)
			{
				m_closed = true;
				for (int i = m_awaiting + m_until.Count; i > 0; i--) Engine.EndIO(Nothing);
				m_awaiting = 0;
				m_until.Clear();
			}
		}

		private void Arrived(JObject m)
		{
			// With the network off nothing more reaches the device, not even the server's word that another
			// of its connections (broken a moment earlier) has gone.
			if (StandInConnection.Offline) return;
			long n = (long)m["n"];
			if (m["hello"] != null)
			{
				Session = (string)m["hello"];
				s_open[Session] = this;
			}
			Inbox.Enqueue(m);
			Interlocked.Exchange(ref m_received, n);
			if (m["w"] is JArray w)
				foreach (JArray d in w)
					if (s_open.TryGetValue((string)d[0], out PhotonLink other))
						SpinWait.SpinUntil(() => other.m_closed || Interlocked.Read(ref other.m_received) >= (long)d[1], 5000);
			lock (this)
			{
				if (m["u"] != null)
				{
					m_awaiting--;
					m_until.Add((long)m["u"]);
				}
				for (int i = m_until.Count - 1; i >= 0; i--)
				{
					if (m_until[i] > n) continue;
					m_until.RemoveAt(i);
					Engine.EndIO(Nothing);
				}
			}
		}
	}
}
