/*
 * Singleton component that wraps the Branch SDK. Start opens a Branch session, and the session
 * callback sets the initialized flag that the identity and link calls check. setIdentity links a
 * user id, clearing any earlier one first. getReferralLink builds a short referral URL keyed by
 * that id, and sendCustomEvent reports named actions. setIdentity and getReferralLink answer
 * through their callbacks, with false or null when the session or identity is not ready.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Core;

using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Services
{
    public class BranchIOManager : SingletonBehaviour<BranchIOManager>
    {
        /// <summary>
        /// True only after a session callback reports no error; an error callback sets it back to
        /// false.
        /// </summary>
        public bool m_isInitialized { get { return _isInitialized; } }
        private bool _isInitialized = false;

        /// <summary>
        /// The user id last linked by setIdentity; null before that, after a failed link, or after
        /// clearIdentity.
        /// </summary>
        public string m_id { get { return _id; } }
        private string _id;

        /// <summary>
        /// Event name sent after each successful setIdentity.
        /// </summary>
        private static readonly string kEventIdentitySet = "identity_set";

        public bool hasIdentity()
        {
            return !string.IsNullOrEmpty(_id);
        }

        /// <summary>
        /// Session callback passed to initSession in Start. Any non-null error marks the manager
        /// uninitialized; otherwise both branches mark it initialized, and link control parameters
        /// only decide whether the referring objects are logged.
        /// </summary>
        private void CallbackWithBranchUniversalObject(BranchUniversalObject buo, BranchLinkProperties linkProps, string error)
        {
            if (error != null)
            {
                Logger.Log.Error("BranchIOManager: ERROR: Initialization failed => " + error);
                _isInitialized = false;
            }
            else
            {
                if (linkProps.controlParams.Count > 0)
                {
                    Logger.Log.Warning("BranchIOManager: Initialization complete!");

                    Logger.Log.Info("BranchIOManager: Universal Object: " + buo.ToJsonString());
                    Logger.Log.Info("BranchIOManager: Link Properties: " + linkProps.ToJsonString());
                    
                    BranchUniversalObject firstObject = Branch.getFirstReferringBranchUniversalObject();
                    Logger.Log.Info("BranchIOManager: First BUO:\n{0}", firstObject.ToJsonString());

                    BranchUniversalObject latestObject = Branch.getLatestReferringBranchUniversalObject();
                    Logger.Log.Info("BranchIOManager: Latest BUO:\n{0}",latestObject.ToJsonString());

                    _isInitialized = true;
                }
                else
                {
                    Logger.Log.Warning("BranchIOManager: Initialization complete!");
                    _isInitialized = true;
                }
            }
        }

        /// <summary>
        /// Same outcome as the universal-object callback, for the parameter-dictionary form: an
        /// error means uninitialized, anything else means initialized after the parameters and
        /// referring objects are logged.
        /// </summary>
        public void CallbackWithParams(Dictionary<string, object> parameters, string error)
        {
            if (error != null)
            {
                Logger.Log.Error("BranchIOManager: ERROR: Initialization failed => " + error);
                _isInitialized = false;
            }
            else
            {
                Logger.Log.Warning("BranchIOManager: Initialization complete!");

                Logger.Log.Info("BranchIOManager: Parameters:\n{0}",BranchThirdParty_MiniJSON.Json.Serialize(parameters));

                BranchUniversalObject firstObject = Branch.getFirstReferringBranchUniversalObject();
                Logger.Log.Info("BranchIOManager: First BUO:\n{0}",firstObject.ToJsonString());

                BranchUniversalObject latestObject = Branch.getLatestReferringBranchUniversalObject();
                Logger.Log.Info("BranchIOManager: Latest BUO:\n{0}",latestObject.ToJsonString());

                _isInitialized = true;
            }
        }

        protected override void initialize()
        {
            base.initialize();
        }

        void Start()
        {
            // Branch debug mode is turned on only in development builds.
            if (Debug.isDebugBuild)
            {
                Branch.setDebug();
            }

            Debug.Log("BranchIOManager: Initializing...");
            // Initialization finishes later, in CallbackWithBranchUniversalObject; until then
            // setIdentity and getReferralLink answer false or null.
            Branch.initSession(CallbackWithBranchUniversalObject);
        }

        public delegate void CallbackIdentity(bool aSuccess);
        public void setIdentity(string aUserID, CallbackIdentity aCallback)
        {
            if (!_isInitialized)
            {
                Logger.Log.Warning("BranchIOManager: setIdentity: Manager is not ready yet!");
                // Answered synchronously, before this method returns.
                aCallback(false);
            }
            else
            {
                if (!string.IsNullOrEmpty(_id))
                {
                    // An earlier identity is logged out before the new one is set, so a failure
                    // below leaves no identity linked.
                    clearIdentity();
                }
                
                Branch.setIdentity(aUserID, (parameters, error) =>
                    {
                        if (error != null)
                        {
                            Logger.Log.Error("BranchIOManager: setIdentity: " + error);
                            _id = null;
                            aCallback(false);
                        }
                        else
                        {
                            _id = aUserID;
                            Logger.Log.Info("BranchIOManager: setIdentity: SUCCESS: " + _id);
                            foreach (KeyValuePair<string, object> kvp in parameters)
                            {
                                Logger.Log.Info("BranchIOManager: setIdentity: " + kvp.Key + " => " + kvp.Value);
                            }
                            // The identity event is sent before the caller's callback runs.
                            sendCustomEvent(kEventIdentitySet);
                            aCallback(true);
                        }
                    });
            }
        }

        public void clearIdentity()
        {
            // Before initialization this only logs and leaves _id as it is.
            if (!_isInitialized)
            {
                Logger.Log.Warning("BranchIOManager: clearIdentity: Manager is not ready yet!");
            }
            else
            {
                if (!string.IsNullOrEmpty(_id))
                {
                    Logger.Log.Info("BranchIOManager: clearIdentity: Cleaning up identity data for => " + _id);
                    _id = null;
                    // _id is cleared before logging out, so hasIdentity is already false when
                    // Branch.logout runs.
                    Branch.logout();
                }
                else
                {
                    Logger.Log.Info("BranchIOManager: clearIdentity: No linked identity found.");
                }
            }
        }

        public delegate void CallbackReferral(string aURL);
        public void getReferralLink(string aChannel, CallbackReferral aCallback)
        {
            if (!_isInitialized)
            {
                Logger.Log.Warning("BranchIOManager: getReferralLink: Manager is not ready yet!");
                aCallback(null);
            }
            else
            {
                // A link needs both a session and an identity; a missing one is answered with null
                // at once.
                if (string.IsNullOrEmpty(_id))
                {
                    Logger.Log.Warning("BranchIOManager: getReferralLink: Identity needs to be set!");
                    aCallback(null);
                }
                else
                {
                    BranchUniversalObject buo = new BranchUniversalObject();
                    // The user id becomes the object's canonical identifier, tying the link to the
                    // identity set by setIdentity.
                    buo.canonicalIdentifier = _id;

                    BranchLinkProperties lp = new BranchLinkProperties();
                    lp.channel = aChannel;
                    lp.feature = "referral";

                    Branch.getShortURL(buo, lp, (url, error) =>
                        {
                            if (error != null)
                            {
                                Logger.Log.Error("BranchIOManager: getReferralLink: " + error);
                                aCallback(null);
                            }
                            else
                            {
                                Logger.Log.Info("BranchIOManager: getReferralLink: SUCCESS: " + url);
                                aCallback(url);
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Does not check initialization; a null data dictionary selects the overload that sends
        /// only the event name.
        /// </summary>
        public void sendCustomEvent(string aEventName, Dictionary<string,object> aEventData = null)
        {
            Logger.Log.Info("BranchIOManager: sendCustomEvent: " + aEventName);
            if (aEventData == null)
            {
                Branch.userCompletedAction(aEventName);
            }
            else
            {
                Branch.userCompletedAction(aEventName, aEventData);
            }
        }
    }
}
