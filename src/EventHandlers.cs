/// <summary>
/// Each delegate type is distinct, so a handler of one can't be assigned to another despite
/// matching shapes.
/// </summary>
public delegate void SessionEventHandler(object sender, SessionEventArgs e);
public delegate void PlayLiveEventHandler(object sender, PlayLiveEventArgs e);
public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
public delegate void ProfileEventHandler(object sender, ProfileEventArgs e);
public delegate void RegisterApplicationEventHandler(object sender, RegisterApplicationEventArgs e);
public delegate void PushNotificationRegistrationEventHandler(object sender, PushNotificationRegistrationEventArgs e);
