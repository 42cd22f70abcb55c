/// <summary>
/// Service callbacks that EventHandlers.cs does not declare.
/// </summary>
public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);
public delegate void AccountEventArgsEventHandler(object sender, AccountEventArgs e);
public delegate void CreateAchievementEventHandler(object sender, CreateAchievementEventArgs e);
public delegate void GetAchievementsEventHandler(object sender, GetAchievementsEventArgs e);
public delegate void GetFriendEventHandler(object sender, GetFriendEventArgs e);
public delegate void GetFriendRequestEventHandler(object sender, GetFriendRequestEventArgs e);
public delegate void GetScoresEventHandler(object sender, GetScoresEventArgs e);
public delegate void GetLeaderboardsScoreCountEventHandler(object sender, GetLeaderboardsScoreCountEventArgs e);
