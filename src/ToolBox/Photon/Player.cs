/*
 * Wraps the Photon LoadBalancingClient for one player and turns its status changes, operation
 * responses and room events into plain C# events for the game. connect sets the app id, custom
 * authentication with user id and token, the nickname and an avatar property, then connects to the
 * master server of the chosen region. OnConnect fires after joining the lobby, and OnFindGame
 * after a random-game attempt. Join and leave events are reported per actor number. Disconnects
 * split into OnDisconnect for a client-started disconnect and OnDisconnectError carrying the
 * status code. Region must be set before connect to take effect.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Photon
{
    internal static class Constants
    {
        public static readonly string AppId = "YOUR_PHOTON_APP_ID";
        public static readonly string AppVersion = "1.0";
        public static readonly float UpdateInterval = 0.05f;


        /// <summary>
        /// Key of the custom player property that carries the avatar URL, set in connect.
        /// </summary>
        public static readonly string PropertyAvatar = "pic";
        public static readonly string DefaultNickname = "Player";
        public static readonly string DefaultAvatar = "https://backend.example/content/ludo/avatars/default.png";
    }

    public class Player : LoadBalancingClient
    {
        public event Action OnConnect;
        public event Action<string> OnConnectError;
        public event Action<bool> OnFindGame;
        public event Action<int> OnGameEntered;
        public event Action<int> OnGameLeft;
        public event Action<int> OnPlayerJoined;
        public event Action<int> OnPlayerLeft;
        public event Action OnDisconnect;
        public event Action<StatusCode> OnDisconnectError;
        public event Action<EventData> OnGameEvent;

        /// <summary>
        /// Region code handed to ConnectToRegionMaster; it is read only when connect runs.
        /// </summary>
        private string _region = "eu";
        public string Region   { get { return _region; } set { _region = value; } }
        
        public Player() : base(ConnectionProtocol.Udp)
        {

        }

        /// <summary>
        /// Routes Photon debug output to the game log by level. ALL is logged as info, and any
        /// other level, such as OFF, is dropped.
        /// </summary>
        public override void DebugReturn(DebugLevel level, string aMessage)
        {
            if(level == DebugLevel.ERROR)
            {
                Log.Error("PHOTON: PLAYER: {0}", aMessage);
            }
            else if(level == DebugLevel.WARNING)
            {
                Log.Warning("PHOTON: PLAYER: {0}", aMessage);
            }
            else if(level == DebugLevel.INFO)
            {
                Log.Info("PHOTON: PLAYER: {0}", aMessage);
            }
            else if(level == DebugLevel.ALL)
            {
                Log.Info("PHOTON: PLAYER: {0}", aMessage);
            }
        }

        public override void OnStatusChanged(StatusCode aStatusCode)
        {
			Log.Debug("PHOTON: PLAYER: STATUS: {0}: {1} => {2}", Server, State, aStatusCode);

			// State is captured before the base handler runs because the base call updates State,
			// and the Disconnect case compares the state before and after.
			ClientState currentClientState = State;

            base.OnStatusChanged(aStatusCode);
			switch(aStatusCode)
			{
				case StatusCode.Disconnect:
					// OnDisconnect fires only when the client itself was disconnecting, moving
					// from Disconnecting to Disconnected. A Disconnect status in any other state
					// raises nothing.
					if(State == ClientState.Disconnected	&&
					   currentClientState == ClientState.Disconnecting	)
					{
						if(OnDisconnect != null) OnDisconnect();
					}
					break;

				// These codes mean the connection was lost or cut by the server, so they raise
				// OnDisconnectError with the code instead of OnDisconnect.
				case StatusCode.TimeoutDisconnect:
				case StatusCode.DisconnectByServerLogic:
				case StatusCode.DisconnectByServerUserLimit:
				case StatusCode.SendError:
				case StatusCode.DisconnectByServerTimeout:
					if(OnDisconnectError != null) OnDisconnectError(aStatusCode);
					break;

				default:
					break;
			}
        }

        public override void OnOperationResponse(OperationResponse aOpResponse)
        {
            // Base handling runs first so the client's state is updated before any event fires.
            base.OnOperationResponse(aOpResponse);

            switch(aOpResponse.OperationCode)
            {
                case OperationCode.Authenticate:
                    // A non-zero return code means authentication was rejected, and the error text
                    // is the whole response as a string. A successful authentication raises
                    // nothing here.
                    if(aOpResponse.ReturnCode != 0) {
                        if(OnConnectError != null) OnConnectError(aOpResponse.ToString());
                    }
                    break;

                // The connection is reported as complete only once the lobby is joined, not at
                // authentication.
                case OperationCode.JoinLobby:
                    if(OnConnect != null) OnConnect();
                    break;

                case OperationCode.JoinRandomGame:
                    // OnFindGame gets true for return code 0 and false for any other code.
                    if(aOpResponse.ReturnCode != 0) {
                        if(OnFindGame != null) OnFindGame(false);
                    } else {
                        if(OnFindGame != null) OnFindGame(true);
                    }
                    
                    break;
            }
        }

        public override void OnEvent(EventData aEvent)
        {
            base.OnEvent(aEvent);

            Dictionary<byte, object> evDataDic = aEvent.Parameters;
            
            //-- Get the player Id from the event data
            int evPlayerId = 0;
            // The actor number stays 0 when the event carries none.
            if(aEvent.Parameters.ContainsKey(ParameterCode.ActorNr))
            {
                evPlayerId = (int)aEvent[ParameterCode.ActorNr];
            }

            switch(aEvent.Code)
            {
                case EventCode.Join:
                {
					//-- Only handle the event if this player was the one who joined
					if(Server == ServerConnection.GameServer)
					{
						// The joining actor's user id, read from its player properties, decides
						// between this client entering the game and another player joining.
						Hashtable props = (Hashtable)evDataDic[ParameterCode.PlayerProperties];
						string userId = (string)props[ActorProperties.UserId];
						if(userId == UserId)
						{
							if(OnGameEntered != null) OnGameEntered(evPlayerId);
						}
						else
						{
							if(OnPlayerJoined != null) OnPlayerJoined(evPlayerId);
						}
					}
                    break;
                }

                case EventCode.Leave:
				{
					if(Server == ServerConnection.GameServer)
					{
						// A leave event without player properties has no user id to compare, so it
						// is reported as another player leaving.
						if(evDataDic.ContainsKey(ParameterCode.PlayerProperties))
						{
							Hashtable props = (Hashtable)evDataDic[ParameterCode.PlayerProperties];
							string userId = (string)props[ActorProperties.UserId];
							if(userId == UserId)
							{
								if(OnGameLeft != null) OnGameLeft(evPlayerId);
							}
							else
							{
								if(OnPlayerLeft != null) OnPlayerLeft(evPlayerId);
							}
						}
						else
						{
							//-- This actually should not happen, since I've sent property information
							//-- while joining a game
							if(OnPlayerLeft != null) OnPlayerLeft(evPlayerId);
						}
					}
                    break;
				}

                default:
                    // Codes up to 200 are passed on as game events; higher codes are Photon's own
                    // events, such as join and leave, and are not forwarded.
                    if(aEvent.Code >= 0 && aEvent.Code <= 200)
                    {
                        if(OnGameEvent != null)	OnGameEvent(aEvent);
                    }
                    break;
            }
        }

        public void connect(string aUID, string aAuthToken, string aNickname = null, string aAvatar = null)
        {
            // Empty credentials fail at once through OnConnectError without touching the
            // connection.
            if(string.IsNullOrEmpty(aUID) || string.IsNullOrEmpty(aAuthToken)) {
                if(OnConnectError != null) OnConnectError("UserId or AuthToken cannot be emtpy!");
                return;
            }

            AppId = Constants.AppId;
            AppVersion = Constants.AppVersion;
            
            UserId = aUID;

            // Custom authentication sends the user id and token as the username and token
            // parameters for the server side to check.
            AuthValues = new AuthenticationValues(UserId);
            AuthValues.AuthType = CustomAuthenticationType.Custom;
            AuthValues.AddAuthParameter("username", UserId);
            AuthValues.AddAuthParameter("token", aAuthToken);

			//-- Native SDK
			NickName = aNickname;

			Hashtable playerProps = new Hashtable();
			// A missing avatar falls back to the default image URL, so the avatar property is set
			// on every attempt that passes the credential check.
			if(string.IsNullOrEmpty(aAvatar)) aAvatar = Constants.DefaultAvatar;
			playerProps.Add(Constants.PropertyAvatar, aAvatar);

			LocalPlayer.SetCustomProperties(playerProps);

            Log.Debug("PHOTON: PLAYER: CONNECT: Connecting to region => {0}", _region);
            // False means the connection could not be started. Otherwise the outcome arrives later
            // through OnConnect, OnConnectError or the status callbacks.
            if(!ConnectToRegionMaster(_region))
            {
                if(OnConnectError != null) OnConnectError("Could not connect to master server!");
                return;
            }
        }

        public void disconnect()
        {
            // Starts a client-side disconnect; when it completes, OnStatusChanged raises
            // OnDisconnect.
            Disconnect();
        }
    }
}
