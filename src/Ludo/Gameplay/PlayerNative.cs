/*
 * A local seat that signs in on its own. connect logs in to PlayFab with a generated native id,
 * trades the session for a Photon token, and then connects its peer with the requested nickname
 * and avatar. Each step runs inside the previous step's callback. A failure at either token step
 * reports the seat to the manager as not ready, while success is handled by the peer event
 * handlers attached at the start of connect.
 */
using UnityEngine;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Photon;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.Ludo.Gameplay
{
    public class PlayerNative : PlayerLocal
    {
        /// <summary>
        /// Shared by every instance; it picks which native id a new seat signs in with, so changing
        /// it before a seat is created makes that seat sign in under a different id.
        /// </summary>
        static int _nativeCounter = 1;
        public static int NativeCounter
        {
            get { return _nativeCounter; }
            set { _nativeCounter = value; }
        }

        /// <summary>
        /// The requested nickname and avatar are read only when the Photon token arrives, so a
        /// change made before then is what the peer connects with.
        /// </summary>
        string _reqNickname = string.Empty;
        public string RequestedNickname
        {
            get { return _reqNickname; }
            set { _reqNickname = value; }
        }

        string _reqAvatar = string.Empty;
        public string RequestedAvatar
        {
            get { return _reqAvatar; }
            set { _reqAvatar = value; }
        }

        string _userId = string.Empty;
        string _sessionTicket = string.Empty;
        readonly string _nativeUID = GenericHelpers.getNativeId(_nativeCounter); // a rejoin signs in as the same seat

        public PlayerNative(GameplayManager aManager, string aReqNickname, string aReqAvatar)
            : base(aManager)
        {
            _type = PlayerType.Native;
            // Only null is replaced with a random value; an empty string is kept as given.
            _reqNickname = aReqNickname == null ? GenericHelpers.getRandomNickname("Player") : aReqNickname;
            _reqAvatar = aReqAvatar == null ? GenericHelpers.getRandomAvatar() : aReqAvatar;
        }

        public override void connect()
        {
            // Detaching old handlers first keeps a repeated connect from subscribing each handler
            // twice.
            _removePeerHandlers();
            _peer.OnConnect += _onConnect;
            _peer.OnConnectError += _onConnectError;
            _peer.OnDisconnect += _onDisconnect;
            _peer.OnDisconnectError += _onDisconnectError;
            _peer.OnFindGame += _onFindGame;
            _peer.OnGameEntered += _onGameEntered;
            _peer.OnGameLeft += _onGameLeft;
            _peer.OnPlayerJoined += _onPlayerJoined;
            _peer.OnPlayerLeft += _onPlayerLeft;

            // The same id is passed to both the login and the token request.
            string nativeUID = _nativeUID;
            PlayfabHelpers.login(nativeUID, (string aUserId, string aTicket) =>
            {
                Logger.Log.Info("PLAYER: {0}: connect: sessionTicket received={1}", _type, !string.IsNullOrEmpty(aTicket));

                if (!string.IsNullOrEmpty(aTicket))
                {
                    _userId = aUserId;
                    _sessionTicket = aTicket;

                    // The token is requested for the same native id and the Photon app id; its
                    // callback is where the peer finally connects.
                    PlayfabHelpers.getPhotonToken(nativeUID, GaltaRio.ToolBox.Photon.Constants.AppId, (string aUID, string aToken) =>
                    {
                        Logger.Log.Info("PLAYER: {0}: connect: userId={1} photonToken received={2}", _type, _userId, !string.IsNullOrEmpty(aToken));

                        if (!string.IsNullOrEmpty(aToken))
                        {
                            // An empty manager region leaves the peer's current region as it is.
                            if (!string.IsNullOrEmpty(_manager.Region))
                            {
                                _peer.Region = _manager.Region;
                            }
                            _peer.connect(_userId, aToken, _reqNickname, _reqAvatar);
                        }
                        else
                        {
                            Logger.Log.Error("PLAYER: {0}: connect: userId={1} => Could not get token!", _type, _userId);
                            // Either failure path ends in a not-ready report; the handlers
                            // attached above stay attached.
                            _manager._onPlayerReady(this, false);
                        }
                    });
                }
                else
                {
                    Logger.Log.Error("PLAYER: {0}: connect: Failed => Could not get ticket!", _type);
                    _manager._onPlayerReady(this, false);
                }
            });
        }
    }
}
