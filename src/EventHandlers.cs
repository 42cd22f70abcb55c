/// <summary>
/// Declares delegate types for session, live-play, notification, profile, registration and
/// service-result callbacks; each follows the .NET (object sender, args) event pattern and differs
/// only in the event-args class it receives.
/// </summary>
public delegate void SessionEventHandler(object sender, SessionEventArgs e);
public delegate void PlayLiveEventHandler(object sender, PlayLiveEventArgs e);
public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
public delegate void ProfileEventHandler(object sender, ProfileEventArgs e);
public delegate void RegisterApplicationEventHandler(object sender, RegisterApplicationEventArgs e);
public delegate void PushNotificationRegistrationEventHandler(object sender, PushNotificationRegistrationEventArgs e);
/// <summary>
/// Callbacks of the account, achievement, friend and leaderboard services.
/// </summary>
public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);
/// <summary>
/// Takes AccountEventArgs; the type name repeats that argument name rather than describing the
/// event.
/// </summary>
public delegate void AccountEventArgsEventHandler(object sender, AccountEventArgs e);
public delegate void CreateAchievementEventHandler(object sender, CreateAchievementEventArgs e);
public delegate void GetAchievementsEventHandler(object sender, GetAchievementsEventArgs e);
public delegate void GetFriendEventHandler(object sender, GetFriendEventArgs e);
public delegate void GetFriendRequestEventHandler(object sender, GetFriendRequestEventArgs e);
public delegate void GetScoresEventHandler(object sender, GetScoresEventArgs e);
/// <summary>
/// When several handlers are subscribed, C# multicast invocation calls each one in subscription
/// order.
/// </summary>
public delegate void GetLeaderboardsScoreCountEventHandler(object sender, GetLeaderboardsScoreCountEventArgs e);
