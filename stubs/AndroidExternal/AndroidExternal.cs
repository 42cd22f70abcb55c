// Stand-in for the game's Android bridge plug-in (AndroidExternal): native popups, opening a URL
// in the device browser, and the web view the broadcaster's sign-in page opens in.
// ShowNativePopup and OpenUrl log (OpenUrl keeps the last URL for tests). DisplayWebView signs
// nobody in unless a test has called SignInBroadcasterUser (nothing in the game or the start
// does); then it plays the page: it asks the page's redirect_uri with code=<user id> added and
// sends the answer's text to the "NetworkManager" object's webViewReloaded, as the plug-in does.
using System;
using System.Net;
using UnityEngine;

public static class AndroidExternal
{
    private static string _broadcasterUserId;

    /// <summary>
    /// The URL given to the last OpenUrl call, or null.
    /// </summary>
    public static string LastOpenedUrl { get; private set; }

    public static void ShowNativePopup(string title, string description)
    {
        Debug.Log("AndroidExternal stand-in: native popup \"" + title + "\": " + description);
    }

    public static void OpenUrl(string url)
    {
        LastOpenedUrl = url;
        Debug.Log("AndroidExternal stand-in: open URL " + url);
    }

    /// <summary>
    /// Shows the sign-in page. With no broadcaster user set, the user closes the page and
    /// nothing happens. With one, the page redirects to its redirect_uri with code=&lt;user id&gt;,
    /// and the text of that answer goes to NetworkManager.webViewReloaded.
    /// </summary>
    public static void DisplayWebView(string url)
    {
        Debug.Log("AndroidExternal stand-in: web view " + url);
        if (_broadcasterUserId == null)
        {
            Debug.Log("AndroidExternal stand-in: nobody signs in, the web view is closed");
            return;
        }

        string redirectUri = GetQueryParameter(url, "redirect_uri");
        if (string.IsNullOrEmpty(redirectUri))
        {
            Debug.Log("AndroidExternal stand-in: the page has no redirect_uri, the web view is closed");
            return;
        }

        string target = AddQueryParameter(redirectUri, "code", _broadcasterUserId);
        WWW page = new WWW(target);
        if (!string.IsNullOrEmpty(page.error))
        {
            Debug.Log("AndroidExternal stand-in: " + target + " failed: " + page.error);
            return;
        }

        GameObject receiver = GameObject.Find("NetworkManager");
        if (receiver == null)
        {
            Debug.Log("AndroidExternal stand-in: no NetworkManager object to receive the page");
            return;
        }
        receiver.SendMessage("webViewReloaded", page.text);
    }

    /// <summary>
    /// Test-only: the broadcaster account that signs in on the next DisplayWebView pages;
    /// null signs nobody in again.
    /// </summary>
    public static void SignInBroadcasterUser(string userId)
    {
        _broadcasterUserId = string.IsNullOrEmpty(userId) ? null : userId;
    }

    private static string GetQueryParameter(string url, string name)
    {
        int questionMark = url.IndexOf('?');
        if (questionMark < 0)
        {
            return null;
        }
        string query = url.Substring(questionMark + 1);
        int hash = query.IndexOf('#');
        if (hash >= 0)
        {
            query = query.Substring(0, hash);
        }
        foreach (string pair in query.Split('&'))
        {
            int equals = pair.IndexOf('=');
            string key = equals >= 0 ? pair.Substring(0, equals) : pair;
            if (WebUtility.UrlDecode(key) == name)
            {
                return equals >= 0 ? WebUtility.UrlDecode(pair.Substring(equals + 1)) : string.Empty;
            }
        }
        return null;
    }

    private static string AddQueryParameter(string url, string name, string value)
    {
        string fragment = string.Empty;
        int hash = url.IndexOf('#');
        if (hash >= 0)
        {
            fragment = url.Substring(hash);
            url = url.Substring(0, hash);
        }
        string separator = url.IndexOf('?') < 0 ? "?" : (url.EndsWith("?") || url.EndsWith("&") ? string.Empty : "&");
        return url + separator + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value) + fragment;
    }
}
