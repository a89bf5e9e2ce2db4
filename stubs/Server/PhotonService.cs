// Stand-in for the Photon cloud behind the LoadBalancing stand-in (stubs/Services/PhotonLoadBalancing.cs): custom
// authentication against the Photon tokens the PlayFab stand-in issues, lobbies, matchmaking, rooms and actors with
// PlayerTtl/EmptyRoomTtl, the master client, custom properties and events; one WebSocket per client at /photon.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
	public static class PhotonService
	{
		public static void Register(StandInServer server)
		{
			PhotonHost host = new PhotonHost(server);
			server.MapSocket("/photon", host.Run);
			// The game's backend finds an open table by its room name or its private pin.
			server.Map("/backend/ludo/api/v2/table", r => host.FindTable((string)r.Body["table_id"], (string)r.Body["pin"]) ?? throw new ServerError(404, "table_not_found"));
		}
	}

	/// <summary>
	/// Rooms live in memory, one set per app id, version and region. Values stay the clients' typed JSON (see
	/// stubs/Services/PhotonCore.cs): the server reads only hashtables {"t":"hash","v":[[key,value],...]}, compares
	/// values by their JSON and writes ints, bytes, bools and strings itself. Operations run one at a time under one
	/// lock and what they send is numbered per socket, so every client gets one ordered stream from each sender.
	/// </summary>
	internal class PhotonHost
	{
		// The same numbers as stubs/Services/PhotonLoadBalancing.cs.
		private const byte OpAuthenticate = 1, OpJoinLobby = 2, OpCreateGame = 3, OpJoinGame = 4, OpJoinRandomGame = 5, OpSetProperties = 6, OpRaiseEvent = 7, OpLeave = 8;
		private const byte EvJoin = 255, EvLeave = 254, EvPropertiesChanged = 253;
		private const byte PActorNr = 254, PPlayerProperties = 249, PTargetActorNr = 253, PProperties = 251, PMasterClientId = 203, PIsInactive = 233, PCustomEventContent = 245;
		private const byte KeyUserId = 253, KeyNickName = 255;
		private const int ToAll = 1, ToMasterClient = 2;
		// Refusals (the callers only tell 0 from the rest).
		private const short NotAllowed = 1, CustomAuthFailed = 2, GameIdAlreadyExists = 3, GameDoesNotExist = 4, GameClosed = 5, GameFull = 6,
			NoMatchFound = 7, UserAlreadyJoined = 8, RejoinerNotFound = 9, ActorNotFound = 10, PropertiesDiffer = 11;

		private class Session
		{
			public readonly string Id = Guid.NewGuid().ToString("N");
			public WebSocket Socket;
			public Task Tail = Task.CompletedTask;
			public long Seq;
			public bool Authed, Gone;
			public string UserId, World, Lobby = "";
			public Room Room;
			public Actor Actor;
		}

		private class Actor
		{
			public int Nr, Stamp;
			public string UserId, Nick;
			public Session Session; // null while inactive
			public readonly Dictionary<string, JArray> Props = new Dictionary<string, JArray>();
		}

		private class Room
		{
			public string Name, World, Lobby;
			public int Max, PlayerTtl, EmptyRoomTtl, NextNr = 1, Master, Stamp;
			public bool Open, Visible, CheckUser, PublishUserId;
			public string[] LobbyProps;
			public long Created;
			public readonly Dictionary<string, JArray> Props = new Dictionary<string, JArray>();
			public readonly List<Actor> Actors = new List<Actor>();
			public string Key { get { return World + "\n" + Name; } }
		}

		private class Refusal : Exception
		{
			public readonly short Code;
			public Refusal(short code, string message) : base(message) { Code = code; }
		}

		private readonly StandInServer m_server;
		private readonly Dictionary<string, Room> m_rooms = new Dictionary<string, Room>();
		private readonly List<(Session to, JObject message)> m_out = new List<(Session, JObject)>();
		private long m_created;

		public PhotonHost(StandInServer server) { m_server = server; }

		public async Task Run(WebSocket socket)
		{
			Session s = new Session();
			try
			{
				s.Socket = socket;
				lock (this) Send(s, new JObject { ["hello"] = s.Id, ["u"] = 1 });
				byte[] buffer = new byte[1 << 16];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult r = await s.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close) break;
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage) continue;
					JObject m = JObject.Parse(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					message.SetLength(0);
					lock (this) Handle(s, m);
				}
			}
			catch (Exception) {}
			lock (this)
			{
				Drop(s);
				Flush(null, null);
				s.Gone = true;
				if (s.Socket != null) s.Tail = s.Tail.ContinueWith(_ => Close(s));
			}
		}

		private void Handle(Session s, JObject m)
		{
			byte op = (byte)m["op"];
			JObject response = new JObject { ["op"] = op, ["i"] = m["i"], ["rc"] = 0 };
			try
			{
				if (!s.Authed && op != OpAuthenticate && op != OpLeave) throw new Refusal(NotAllowed, "not authenticated");
				switch (op)
				{
					case OpAuthenticate: Authenticate(s, m, response); break;
					case OpJoinLobby: s.Lobby = (string)m["lobby"] ?? ""; break;
					case OpCreateGame: Create(s, m, response); break;
					case OpJoinGame: JoinByName(s, m, response); break;
					case OpJoinRandomGame: JoinRandom(s, m, response); break;
					case OpSetProperties: SetProperties(s, m); break;
					case OpRaiseEvent: Raise(s, m); break;
					case OpLeave: Drop(s); break;
					default: throw new Refusal(NotAllowed, "unknown operation " + op);
				}
			}
			catch (Refusal e) { response["rc"] = e.Code; response["dm"] = e.Message; }
			catch (Exception e) { m_out.Clear(); response["rc"] = NotAllowed; response["dm"] = "bad request: " + e.Message; }
			Flush(s, response);
			if (op == OpLeave)
			{
				s.Gone = true;
				s.Tail = s.Tail.ContinueWith(_ => Close(s));
			}
		}

		/// <summary>
		/// Sends what the operation caused: first to the other sessions, then to the requester its response (with "w",
		/// the other sessions' message numbers, and "u", the number of its own last message) and its own messages.
		/// </summary>
		private void Flush(Session requester, JObject response)
		{
			JArray w = new JArray();
			foreach (IGrouping<Session, JObject> batch in m_out.Where(o => o.to != requester).GroupBy(o => o.to, o => o.message))
			{
				Send(batch.Key, batch.ToArray());
				w.Add(new JArray(batch.Key.Id, batch.Key.Seq));
			}
			if (requester != null)
			{
				List<JObject> mine = m_out.Where(o => o.to == requester).Select(o => o.message).ToList();
				response["w"] = w;
				if ((byte)response["op"] != OpLeave) response["u"] = requester.Seq + 1 + mine.Count;
				mine.Insert(0, response);
				Send(requester, mine.ToArray());
			}
			m_out.Clear();
		}

		/// <summary>What one operation sends a session goes in one frame (an array when there are several), so no
		/// message waits behind another on the wire.</summary>
		private static void Send(Session s, params JObject[] messages)
		{
			foreach (JObject message in messages) message["n"] = ++s.Seq;
			if (s.Gone) return;
			JToken frame = messages.Length == 1 ? (JToken)messages[0] : new JArray(messages);
			byte[] bytes = Encoding.UTF8.GetBytes(frame.ToString(Formatting.None));
			s.Tail = s.Tail.ContinueWith(_ =>
			{
				try { s.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult(); }
				catch (Exception) {}
			});
		}

		private static void Close(Session s)
		{
			try { s.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).GetAwaiter().GetResult(); }
			catch (Exception) {}
		}

		private void Later(int milliseconds, Action action)
		{
			Task.Delay(Math.Max(0, milliseconds)).ContinueWith(_ =>
			{
				lock (this)
				{
					action();
					Flush(null, null);
				}
			});
		}

		// ---- operations ----

		/// <summary>Custom auth: the token must be one the PlayFab stand-in issued to that user ("username").</summary>
		private void Authenticate(Session s, JObject m, JObject response)
		{
			if (s.Authed) throw new Refusal(NotAllowed, "already authenticated");
			Dictionary<string, string> query = new Dictionary<string, string>();
			foreach (string part in ((string)m["params"] ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = part.IndexOf('=');
				if (eq > 0) query[Uri.UnescapeDataString(part.Substring(0, eq))] = Uri.UnescapeDataString(part.Substring(eq + 1));
			}
			query.TryGetValue("username", out string user);
			query.TryGetValue("token", out string token);
			string owner = null;
			lock (m_server.Store)
				if (token != null) m_server.Store.Section<Dictionary<string, string>>("photonTokens").TryGetValue(token, out owner);
			string claimed = (string)m["user"];
			if (m.Value<int?>("auth") == null || user == null || owner != user || (claimed != null && claimed != user))
				throw new Refusal(CustomAuthFailed, "custom authentication failed: the token is not " + (user ?? "anybody") + "'s");
			s.Authed = true;
			s.UserId = user;
			s.World = (string)m["app"] + "/" + (string)m["version"] + "/" + (string)m["region"];
			response["user"] = user;
		}

		private void Create(Session s, JObject m, JObject response)
		{
			NotInRoom(s);
			string name = string.IsNullOrEmpty((string)m["room"]) ? Guid.NewGuid().ToString() : (string)m["room"];
			if (m_rooms.ContainsKey(s.World + "\n" + name)) throw new Refusal(GameIdAlreadyExists, "a room named " + name + " exists");
			Room r = new Room
			{
				Name = name, World = s.World, Lobby = (string)m["lobby"] ?? s.Lobby, Max = (int)m["max"], Open = (bool)m["open"], Visible = (bool)m["visible"],
				CheckUser = (bool)m["checkUser"], PublishUserId = (bool)m["publishUserId"], PlayerTtl = (int)m["playerTtl"], EmptyRoomTtl = (int)m["emptyRoomTtl"],
				LobbyProps = m["lobbyProps"].ToObject<string[]>(), Created = ++m_created,
			};
			Merge(r.Props, m["props"]);
			m_rooms[r.Key] = r;
			Enter(s, r, m, response, false);
		}

		private void JoinByName(Session s, JObject m, JObject response)
		{
			NotInRoom(s);
			if (!m_rooms.TryGetValue(s.World + "\n" + (string)m["room"], out Room r)) throw new Refusal(GameDoesNotExist, "no room named " + m["room"]);
			bool rejoin = (bool?)m["rejoin"] == true;
			if (!rejoin && Unjoinable(s, r) is Refusal refusal) throw refusal;
			Enter(s, r, m, response, rejoin);
		}

		/// <summary>FillRoom: the oldest visible, joinable room of the lobby with that max (0: any) whose lobby properties match.</summary>
		private void JoinRandom(Session s, JObject m, JObject response)
		{
			NotInRoom(s);
			string lobby = (string)m["lobby"] ?? s.Lobby;
			int max = (int)m["max"];
			Room r = m_rooms.Values.Where(x => x.World == s.World && x.Lobby == lobby && x.Visible && (max == 0 || x.Max == max)
				&& x.Actors.Any(a => a.Session != null) && Unjoinable(s, x) == null && Matches(x.Props, m["expected"], x.LobbyProps)).OrderBy(x => x.Created).FirstOrDefault();
			if (r == null) throw new Refusal(NoMatchFound, "no match found");
			Enter(s, r, m, response, false);
		}

		private static Refusal Unjoinable(Session s, Room r)
		{
			if (!r.Open) return new Refusal(GameClosed, "room " + r.Name + " is closed");
			if (r.Max > 0 && r.Actors.Count >= r.Max) return new Refusal(GameFull, "room " + r.Name + " is full");
			if (r.CheckUser && r.Actors.Any(a => a.UserId == s.UserId)) return new Refusal(UserAlreadyJoined, s.UserId + " is already in room " + r.Name);
			return null;
		}

		/// <summary>A new actor, or on rejoin this user's actor back (same number, properties kept); Join goes to everyone in.</summary>
		private void Enter(Session s, Room r, JObject m, JObject response, bool rejoin)
		{
			Actor a;
			if (rejoin)
			{
				a = r.Actors.Where(x => x.UserId == s.UserId).OrderBy(x => x.Session != null).FirstOrDefault();
				if (a == null) throw new Refusal(RejoinerNotFound, s.UserId + " has no actor in room " + r.Name);
				if (a.Session != null) throw new Refusal(UserAlreadyJoined, s.UserId + " is active in room " + r.Name);
			}
			else
			{
				a = new Actor { Nr = r.NextNr++, UserId = s.UserId, Nick = (string)m["nick"] };
				Merge(a.Props, m["actorProps"]);
				r.Actors.Add(a);
			}
			a.Session = s;
			a.Stamp++;
			r.Stamp++;
			s.Room = r;
			s.Actor = a;
			if (r.Master == 0) r.Master = a.Nr;
			response["room"] = new JObject
			{
				["name"] = r.Name, ["master"] = r.Master, ["props"] = Hash(r.Props.Values),
				["actors"] = new JArray(r.Actors.Select(x => new JObject { ["nr"] = x.Nr, ["inactive"] = x.Session == null, ["props"] = ActorHash(r, x) })),
			};
			response["actor"] = a.Nr;
			Broadcast(r, Event(EvJoin, (PActorNr, Typed("int", a.Nr)), (PPlayerProperties, ActorHash(r, a)), (PMasterClientId, Typed("int", r.Master))));
		}

		/// <summary>
		/// The session leaves its room: with a PlayerTtl its actor stays, inactive, for that long (-1: for ever); the
		/// master passes to the lowest active actor; a room with nobody active goes EmptyRoomTtl later.
		/// </summary>
		private void Drop(Session s)
		{
			Room r = s.Room;
			Actor a = s.Actor;
			s.Room = null;
			s.Actor = null;
			if (r == null) return;
			a.Session = null;
			bool keep = r.PlayerTtl != 0;
			if (!keep) r.Actors.Remove(a);
			if (r.Master == a.Nr) r.Master = r.Actors.Where(x => x.Session != null).Select(x => x.Nr).DefaultIfEmpty(0).Min();
			Broadcast(r, LeaveEvent(r, a, keep));
			int stamp = ++a.Stamp;
			if (keep && r.PlayerTtl > 0)
				Later(r.PlayerTtl, () => { if (a.Stamp == stamp && r.Actors.Remove(a)) Broadcast(r, LeaveEvent(r, a, false)); });
			if (r.Actors.Any(x => x.Session != null)) return;
			int roomStamp = ++r.Stamp;
			Later(r.EmptyRoomTtl, () => { if (r.Stamp == roomStamp && m_rooms.TryGetValue(r.Key, out Room same) && same == r) m_rooms.Remove(r.Key); });
		}

		/// <summary>Actor 0 is the room. With expected values the write happens only if they match. Everyone in hears of it, the writer too.</summary>
		private void SetProperties(Session s, JObject m)
		{
			Room r = InRoom(s);
			int target = (int)m["actor"];
			Dictionary<string, JArray> into = target == 0 ? r.Props : r.Actors.FirstOrDefault(x => x.Nr == target)?.Props;
			if (into == null) throw new Refusal(ActorNotFound, "no actor " + target + " in room " + r.Name);
			if (m["expected"] is JObject expected && !Matches(into, expected, null)) throw new Refusal(PropertiesDiffer, "the expected properties differ");
			if (target == 0 && m["open"] != null) r.Open = (bool)m["open"];
			if (target == 0 && m["visible"] != null) r.Visible = (bool)m["visible"];
			if (!(m["props"] is JObject props)) return;
			Merge(into, props);
			Broadcast(r, Event(EvPropertiesChanged, (PTargetActorNr, Typed("int", target)), (PProperties, props), (PActorNr, Typed("int", s.Actor.Nr))));
		}

		private void Raise(Session s, JObject m)
		{
			Room r = InRoom(s);
			JObject ev = Event((byte)m["code"], (PActorNr, Typed("int", s.Actor.Nr)));
			if (m["data"] != null && m["data"].Type != JTokenType.Null) ev["p"][PCustomEventContent.ToString()] = m["data"];
			IEnumerable<Actor> to;
			if (m["targets"] is JArray targets) to = r.Actors.Where(a => targets.Any(t => (int)t == a.Nr));
			else if ((int)m["receivers"] == ToAll) to = r.Actors;
			else if ((int)m["receivers"] == ToMasterClient) to = r.Actors.Where(a => a.Nr == r.Master);
			else to = r.Actors.Where(a => a != s.Actor);
			foreach (Actor a in to.Where(a => a.Session != null).ToList()) m_out.Add((a.Session, ev));
		}

		// ---- helpers ----

		private static Room InRoom(Session s) { return s.Room ?? throw new Refusal(NotAllowed, "not in a room"); }
		private static void NotInRoom(Session s) { if (s.Room != null) throw new Refusal(NotAllowed, "already in room " + s.Room.Name); }

		private void Broadcast(Room r, JObject message)
		{
			foreach (Actor a in r.Actors.Where(a => a.Session != null)) m_out.Add((a.Session, message));
		}

		/// <summary>The name, rules, size and bet of the newest open room with that name or pin, or null.</summary>
		public object FindTable(string name, string pin)
		{
			lock (this)
			{
				Room room = m_rooms.Values.OrderByDescending(x => x.Created).FirstOrDefault(x => x.Open && x.Actors.Count < x.Max
					&& (name != null ? x.Name == name : Prop(x, "pn")?.ToString() == pin));
				return room == null ? null : new { table_id = room.Name, type = (int?)Prop(room, "t"), max_players = room.Max, bet = (int?)Prop(room, "ba"), pin = (int?)Prop(room, "pn") };
			}
		}

		private static JToken Prop(Room room, string key)
		{
			return room.Props.TryGetValue(Typed("string", key).ToString(Formatting.None), out JArray pair) ? pair[1]["v"] : null;
		}

		private static JObject Typed(string type, JToken value) { return new JObject { ["t"] = type, ["v"] = value }; }

		private static JObject Hash(IEnumerable<JArray> pairs) { return Typed("hash", new JArray(pairs.Select(p => p.DeepClone()))); }

		/// <summary>An actor as clients see it: its custom properties plus its nickname and (if published) user id.</summary>
		private static JObject ActorHash(Room r, Actor a)
		{
			List<JArray> pairs = a.Props.Values.ToList();
			pairs.Add(new JArray(Typed("byte", KeyNickName), Typed("string", a.Nick)));
			if (r.PublishUserId) pairs.Add(new JArray(Typed("byte", KeyUserId), Typed("string", a.UserId)));
			return Hash(pairs);
		}

		private static JObject LeaveEvent(Room r, Actor a, bool inactive)
		{
			JArray user = new JArray();
			if (r.PublishUserId) user.Add(new JArray(Typed("byte", KeyUserId), Typed("string", a.UserId)));
			return Event(EvLeave, (PActorNr, Typed("int", a.Nr)), (PPlayerProperties, Typed("hash", user)), (PIsInactive, Typed("bool", inactive)), (PMasterClientId, Typed("int", r.Master)));
		}

		private static JObject Event(byte code, params (byte code, JToken value)[] parameters)
		{
			JObject p = new JObject();
			foreach ((byte c, JToken v) in parameters) p[c.ToString()] = v;
			return new JObject { ["ev"] = code, ["p"] = p };
		}

		/// <summary>Writes a typed hashtable into properties; a null value removes the key.</summary>
		private static void Merge(Dictionary<string, JArray> into, JToken hash)
		{
			foreach (JArray pair in hash["v"])
			{
				string key = pair[0].ToString(Formatting.None);
				if (pair[1].Type == JTokenType.Null) into.Remove(key); else into[key] = (JArray)pair.DeepClone();
			}
		}

		/// <summary>Every expected value equals the property's (null: absent); with lobbyProps, only those keys can match.</summary>
		private static bool Matches(Dictionary<string, JArray> props, JToken expected, string[] lobbyProps)
		{
			foreach (JArray pair in expected["v"])
			{
				if (lobbyProps != null && !((string)pair[0]["t"] == "string" && lobbyProps.Contains((string)pair[0]["v"]))) return false;
				bool same = props.TryGetValue(pair[0].ToString(Formatting.None), out JArray have) ? JToken.DeepEquals(have[1], pair[1]) : pair[1].Type == JTokenType.Null;
				if (!same) return false;
			}
			return true;
		}
	}
}
