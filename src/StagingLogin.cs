/*
 * A Unity test screen that logs a player in through AccountManager with Google Play or Facebook
 * and shows the result. Start relabels the native button and runs a coroutine that keeps both
 * login buttons switched off until AccountManager reports ready. The two public handlers pass an
 * account type to _login. On success it fills in the nickname, id, downloaded avatar and coin
 * count. On failure it shows the return code.
 */
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json;
using ExitGames.Client.Photon;

using DG.Tweening;

using GaltaRio.ToolBox.Common.Utilities;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.ToolBox.Accounts;

using BestHTTP;

using PlayFab;

using GaltaRio.Ludo.Gameplay;

using Rei;
using GaltaRio.ToolBox.Common.Utilities.Timer;

public class StagingLogin : MonoBehaviour
{
    public Button ButtonNativeLogin;
    public Button ButtonNativeFacebook;
    public Image Avatar;
    public Text Nickname;
    public Text PlayfabUID;
    public Text Status;

    void Awake()
    {
        // Logging is configured in Awake so it is already in effect when Start and the login flow
        // run.
        Log.setLogLevel(LogLevel.VERBOSE);
        Log.enableImmediateMode(true);
    }

    void Start()
    {
        ButtonNativeLogin.GetComponentInChildren<Text>().text = "Google Play";

        StartCoroutine(_waitForReady());
    }

    System.Collections.IEnumerator _waitForReady()
    {
        Status.text = "Initializing...";

        ButtonNativeLogin.enabled = false;
        ButtonNativeFacebook.enabled = false;

        // WaitUntil checks the predicate once per frame, so the buttons come back on the first
        // frame after AccountManager becomes ready.
        yield return new WaitUntil(() => { return AccountManager.IsReady; });

        Status.text = "Ready!";

        ButtonNativeLogin.enabled = true;
        ButtonNativeFacebook.enabled = true;
    }

    void _login(AccountType aType)
    {
        // The handlers check readiness again because a call can still reach _login before the
        // coroutine has finished waiting.
        if (AccountManager.IsReady)
        {
            Status.text = string.Format("Logging in => {0}...", aType.ToString());

            AccountManager.login(aType, (aRetCode) =>
            {
                if (aRetCode == ReturnCode.OK)
                {
                    Nickname.text = AccountManager.LocalPlayer.Nickname;
                    PlayfabUID.text = AccountManager.LocalPlayer.Id;

                    DownloadManager.get(AccountManager.LocalPlayer.Avatar, Download.Priority.Normal, null, (d) =>
                    {
                        Texture2D avatarTexture = d.AsTexture;

                        // The sprite spans the whole downloaded texture, with its pivot at the
                        // centre (0.5, 0.5).
                        Avatar.overrideSprite = Sprite.Create(avatarTexture, new Rect(0.0f, 0.0f, avatarTexture.width, avatarTexture.height), new Vector2(0.5f, 0.5f));
                    }, (d, err) =>
                    {
                    }, null);

                    // The friend-list callback is logged once for each report it makes, as current
                    // out of total.
                    AccountManager.refreshFriendList((code, cur, total, friendId) =>
                    {
                        Log.Debug("FRIENDS: {0}: {1}/{2} => {3}", code, cur, total, friendId);
                    });

                    Status.text = AccountManager.LocalPlayer.Coins + " Coins";
                }
                else
                {
                    Status.text = aRetCode.ToString();
                }
            });
        }
        else
        {
            Status.text = "Not Ready!";
        }
    }

    public void onLoginNative()
    {
        _login(AccountType.GOOGLEPLAY);
    }

    public void onLoginFacebook()
    {
        _login(AccountType.FACEBOOK);
    }
}
