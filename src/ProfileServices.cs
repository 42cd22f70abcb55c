using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Tools;

/// <summary>
/// Static wrappers for the profile-section endpoints. A section is a named set of string
/// key/values kept per account on the server (e.g. "local.harry_profile").
/// </summary>
public class ProfileServices
{
    #region Static stuff

    /// <summary>
    /// Expects {"response":{"&lt;accountId&gt;":{"&lt;section&gt;":{key:value,...}}}} and gives one Profile per
    /// account and section, its values as strings. Any bad reply gives a failed args with no
    /// profiles and the raw data.
    /// </summary>
    private static ProfileEventArgs ToProfileEventArgs(string data)
    {
        try
        {
            Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
            Hashtable response = decoded["response"] as Hashtable;
            List<Profile> profiles = new List<Profile>();
            foreach (DictionaryEntry account in response)
            {
                Hashtable sections = account.Value as Hashtable;
                foreach (DictionaryEntry section in sections)
                {
                    Hashtable values = section.Value as Hashtable;
                    List<KeyValue> properties = new List<KeyValue>();
                    foreach (DictionaryEntry value in values)
                    {
                        string key = value.Key.ToString();
                        properties.Add(new KeyValue(key, ServiceManager.Instance.DecodeString(values, key)));
                    }
                    profiles.Add(new Profile(section.Key.ToString(), properties.ToArray()));
                }
            }
            return new ProfileEventArgs(profiles.ToArray(), true);
        }
        catch (Exception e)
        {
            Utils.Log(e.Message);
            return new ProfileEventArgs(data, false);
        }
    }

    #endregion

    #region GetProfile
    /// <summary>
    /// Reads one section of the session's own account.
    /// </summary>
    public static void GetProfile(ProfileEventHandler onSuccess, PlayLiveEventHandler onError, string section)
    {
        string url = "/profile?section=" + section;
        ServiceManager.Instance.ProcessRequest(
            (s, e) =>
            {
                if (onSuccess != null) onSuccess(s, ProfileServices.ToProfileEventArgs(e.ToString()));
            },
            onError, url, null, true, "GET"
        );
    }
    #endregion

    #region GetProfiles
    /// <summary>
    /// Reads one section of each listed account. The raw reply goes to onSuccess, one entry per
    /// requested id (an unknown id gets an empty section).
    /// </summary>
    public static void GetProfiles(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string section, string[] ids)
    {
        string url = "/profile?section=" + section + "&ids=" + string.Join(",", ids);
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, url, null, true, "GET");
    }
    #endregion

    #region UpdateProfile
    /// <summary>
    /// Merges the given keys into the session account's sections; the other keys are kept.
    /// </summary>
    public static void UpdateProfile(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, Profile[] profiles)
    {
        string url = "/profile";
        ArrayList profileList = new ArrayList();
        for (int i = 0; i < profiles.Length; i++)
        {
            Hashtable properties = new Hashtable();
            if (profiles[i].Properties != null)
            {
                foreach (KeyValue property in profiles[i].Properties)
                {
                    properties[property.Key] = property.Value;
                }
            }
            Hashtable profile = new Hashtable();
            profile.Add("name", profiles[i].Name);
            profile.Add("properties", properties);
            profileList.Add(profile);
        }
        Hashtable parameters = new Hashtable();
        parameters.Add("profiles", profileList);
        ServiceManager.Instance.ProcessRequest(
            (s, e) =>
            {
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
            },
            onError, url, parameters, true, "PUT"
        );
    }
    #endregion
}
