/*
 * Registers the device for push notifications. Registration posts the platform, locale and channel
 * list to the push registration endpoint through ServiceManager. On success it turns the JSON
 * reply into registration event args for the caller's handler. Request errors go straight to
 * onError and are not converted.
 */
using System.Collections;
using Assets.Scripts.Tools;
using UnityEngine;
public class PushNotificationServices
{
    private static PushNotificationRegistrationEventArgs ToPushNotificationRegistrationEventArgs(string data)
    {
        try
        {
            Hashtable hash = MiniJSON.JsonDecode(data) as Hashtable;
            Hashtable response = hash["response"] as Hashtable;

            // A reply whose response object has an id counts as success. A reply with no response
            // object makes response null, so ContainsKey throws and the catch reports failure.
            // Both failure paths carry the raw reply text.
            if (response.ContainsKey(@"id"))
            {
                return new PushNotificationRegistrationEventArgs(response[@"id"].ToString(), true, null);
            }
            else
            {
                return new PushNotificationRegistrationEventArgs(false, data);
            }
        }
        catch (System.Exception e)
        {
            Utils.Log(e.ToString());
            return new PushNotificationRegistrationEventArgs(false, data);
        }
    }

    public static void Registration(PushNotificationRegistrationEventHandler onSuccess, PlayLiveEventHandler onError, string platform, string[] channels, string locale)
    {
        string path = @"/push/registration";
        Hashtable datahash = new Hashtable();

        ArrayList channelsArray = new ArrayList();
        // Each channel becomes its own object. A null entry still adds an empty object, so the
        // array length always equals channels.Length.
        for (int i = 0; i < channels.Length; i++)
        {
            Hashtable ch = new Hashtable();
            if (channels[i] != null)
            {
                ch.Add(@"channel", channels[i]);
            }
            channelsArray.Add(ch);
        }
        datahash.Add(@"platform", platform);
        datahash.Add(@"locale", locale);
        datahash.Add(@"channels", channelsArray);

        ServiceManager.Instance.ProcessRequest((s, e) =>
        {
            if (onSuccess != null)
            {
                // The reply is converted with ToString before it is parsed. When onSuccess is
                // null, the reply is dropped and never parsed.
                onSuccess(s, ToPushNotificationRegistrationEventArgs(e.ToString()));
            }
        }, onError, path, datahash, true, "POST");
    }
}
