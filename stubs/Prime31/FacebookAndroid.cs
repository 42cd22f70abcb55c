// Stand-in for the Prime31 Facebook plug-in for Android: the Facebook sign-in and share dialog.
// Nobody is signed in unless a test has set a user with SetTestUser (nothing in the game or the
// start calls it). login() then opens a session for that user, otherwise it fails. The answers
// come through FacebookManager's events, raised synchronously inside the call.
using System;
using System.Collections.Generic;
using System.Globalization;
using Prime31;

public static class FacebookAndroid
{
    private const string PublishPermission = "publish_actions";

    private static readonly string[] ReadPermissions = { "public_profile", "user_friends" };

    private static string _userId;
    private static string _userName;
    private static List<KeyValuePair<string, string>> _friends = new List<KeyValuePair<string, string>>();
    private static bool _sessionOpen;
    private static List<string> _permissions = new List<string>();

    public static void init()
    {
    }

    /// <summary>
    /// With a test user: opens the session with the read permissions and raises
    /// sessionOpenedEvent. Without one: raises loginFailedEvent.
    /// </summary>
    public static void login()
    {
        if (_userId == null)
        {
            UnityEngine.Debug.Log("FacebookAndroid stand-in: login refused, no user signs in");
            FacebookManager.RaiseLoginFailed(new P31Error("The user cancelled the Facebook login"));
            return;
        }

        _sessionOpen = true;
        _permissions = new List<string>(ReadPermissions);
        UnityEngine.Debug.Log("FacebookAndroid stand-in: session opened for " + _userName + " (" + _userId + ")");
        FacebookManager.RaiseSessionOpened();
    }

    /// <summary>
    /// Closes the session; the test user stays, so a later login() opens it again.
    /// </summary>
    public static void logout()
    {
        _sessionOpen = false;
        _permissions = new List<string>();
    }

    public static bool isSessionValid()
    {
        return _sessionOpen;
    }

    /// <summary>
    /// The permissions granted to the open session (strings); empty when signed out.
    /// </summary>
    public static List<object> getSessionPermissions()
    {
        List<object> result = new List<object>();
        if (_sessionOpen)
        {
            foreach (string permission in _permissions)
            {
                result.Add(permission);
            }
        }
        return result;
    }

    /// <summary>
    /// Signed in: grants the permissions and raises reauthorizationSucceededEvent. Signed out:
    /// raises reauthorizationFailedEvent.
    /// </summary>
    public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience defaultAudience)
    {
        if (!_sessionOpen)
        {
            FacebookManager.RaiseReauthorizationFailed(new P31Error("No open Facebook session to reauthorize"));
            return;
        }

        if (permissions != null)
        {
            foreach (string permission in permissions)
            {
                if (!_permissions.Contains(permission))
                {
                    _permissions.Add(permission);
                }
            }
        }
        FacebookManager.RaiseReauthorizationSucceeded();
    }

    /// <summary>
    /// "stream.publish" while signed in: the post is published and dialogCompletedWithUrlEvent
    /// gets a URL carrying post_id=&lt;user id&gt;_&lt;number computed from the post&gt;.
    /// Signed out, or another dialog: dialogFailedEvent.
    /// </summary>
    public static void showDialog(string dialogType, Dictionary<string, string> parameters)
    {
        if (!_sessionOpen)
        {
            FacebookManager.RaiseDialogFailed(new P31Error("No open Facebook session for the dialog"));
            return;
        }
        if (dialogType != "stream.publish")
        {
            FacebookManager.RaiseDialogFailed(new P31Error("Dialog not available: " + dialogType));
            return;
        }

        string postId = _userId + "_" + HashPost(dialogType, parameters).ToString(CultureInfo.InvariantCulture);
        UnityEngine.Debug.Log("FacebookAndroid stand-in: published post " + postId);
        FacebookManager.RaiseDialogCompletedWithUrl("fbconnect://success/?post_id=" + Uri.EscapeDataString(postId));
    }

    /// <summary>
    /// Test-only: the Facebook account that login() signs into, with its friends as
    /// (id, name) pairs. Closes any open session. Nothing in the game or the start calls it.
    /// </summary>
    public static void SetTestUser(string id, string name, List<KeyValuePair<string, string>> friends)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentException("A test user needs an id", "id");
        }
        _userId = id;
        _userName = name ?? string.Empty;
        _friends = friends != null
            ? new List<KeyValuePair<string, string>>(friends)
            : new List<KeyValuePair<string, string>>();
        logout();
    }

    internal static string SessionUserId
    {
        get { return _sessionOpen ? _userId : null; }
    }

    internal static string SessionUserName
    {
        get { return _sessionOpen ? _userName : null; }
    }

    internal static List<KeyValuePair<string, string>> SessionFriends
    {
        get { return _sessionOpen ? _friends : new List<KeyValuePair<string, string>>(); }
    }

    private static uint HashPost(string dialogType, Dictionary<string, string> parameters)
    {
        // FNV-1a over the dialog type and the parameters in key order.
        uint hash = 2166136261;
        List<string> parts = new List<string>();
        parts.Add(dialogType);
        if (parameters != null)
        {
            List<string> keys = new List<string>(parameters.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys)
            {
                parts.Add(key + "=" + parameters[key]);
            }
        }
        foreach (string part in parts)
        {
            foreach (char c in part + "\n")
            {
                hash ^= c;
                hash *= 16777619;
            }
        }
        return hash;
    }
}
