using System;
using Assets.Scripts.Tools;
using Neolane;

/// <summary>
/// The game's side of the push notification SDK. NetworkManager sets it up in its Awake and hands
/// on its Update and OnApplicationPause. The device is registered for remote pushes under the
/// player's account id, which only exists once a session is open, so Update waits for it.
/// </summary>
public class NotificationManager
{
    private static NotificationManager _instance;

    private bool _isSetUp;
    private bool _areRemotePushesEnabled;
    private string _registeredAccountID;

    private NotificationManager()
    {
    }

    public static NotificationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NotificationManager();
            }
            return _instance;
        }
    }

    public void SetupNeolaneSDK()
    {
        if (_isSetUp)
        {
            return;
        }
        NeolaneSDK.Init("YOUR_NEOLANE_INTEGRATION_KEY");
        _isSetUp = true;
        Utils.Log("Push SDK set up");
    }

    public void SetRemotePushesEnabled(bool enabled)
    {
        _areRemotePushesEnabled = enabled;
        _registeredAccountID = null;
        if (enabled)
        {
            NeolaneSDK.RegisterForRemotePushes();
        }
        else
        {
            NeolaneSDK.UnregisterForRemotePushes();
        }
    }

    public void OnApplicationPause(bool pause)
    {
        NeolaneSDK.SetApplicationInBackground(pause);
    }

    /// <summary>
    /// Schedules a local notification with the text, due at the given time.
    /// </summary>
    public void ScheduleLocalNotification(string message, DateTime date)
    {
        Utils.Log("Local notification scheduled for " + date + ": " + message);
        NeolaneSDK.ScheduleLocalNotification(message, date);
    }

    /// <summary>
    /// Registers the device token under the current account once both exist, and again after a
    /// change of account.
    /// </summary>
    public void Update()
    {
        if (!_areRemotePushesEnabled || NeolaneSDK.DeviceToken == null)
        {
            return;
        }

        Session session = ServiceManager.Instance.CurrentSession;
        if (session == null || session.AccountID == _registeredAccountID)
        {
            return;
        }

        _registeredAccountID = session.AccountID;
        NeolaneSDK.RegisterDevice(NeolaneSDK.DeviceToken, _registeredAccountID);
        Utils.Log("Push device registered for account " + _registeredAccountID);
    }
}
