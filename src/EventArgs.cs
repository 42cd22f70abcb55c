using System;

/// <summary>
/// A raw service reply. Message is the reply text (or the transport error); ToString() returns the
/// same text, which the service wrappers parse as JSON.
/// </summary>
public class PlayLiveEventArgs : EventArgs
{
    public PlayLiveEventArgs(string message, Exception e)
    {
        Message = message;
    }

    public string Message { get; private set; }

    public override string ToString()
    {
        return Message;
    }
}

/// <summary>
/// Result of a call whose success reply is exactly {}; otherwise Message holds the reply text.
/// </summary>
public class BooleanEventArgs : EventArgs
{
    public BooleanEventArgs(bool isSucceed, string message)
    {
        IsSucceed = isSucceed;
        Message = message;
    }

    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// A session reply: the ids and expiration, or on failure the reply text in Message.
/// </summary>
public class SessionEventArgs : EventArgs
{
    public SessionEventArgs(string accountID, string applicationID, string sessionID, string expirationTime, bool isSucceed)
    {
        AccountID = accountID;
        ApplicationID = applicationID;
        SessionID = sessionID;
        ExpirationTime = expirationTime;
        IsSucceed = isSucceed;
    }

    public SessionEventArgs(string message, bool isSucceed)
    {
        Message = message;
        IsSucceed = isSucceed;
    }

    public string AccountID { get; private set; }
    public string ApplicationID { get; private set; }
    public string SessionID { get; private set; }
    public string ExpirationTime { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// Account information, filled field by field by AccountServices; on failure the reply text is in
/// Message.
/// </summary>
public class AccountEventArgs : EventArgs
{
    public AccountEventArgs()
    {
    }

    public AccountEventArgs(string message, bool isSucceed)
    {
        Message = message;
        IsSucceed = isSucceed;
    }

    public string AccountID { get; set; }
    public string PhoneNumber { get; set; }
    public string UpdateTime { get; set; }
    public string PictureID { get; set; }
    public string Locale { get; set; }
    public string PictureUrl { get; set; }
    public string CreationTime { get; set; }
    public string FullName { get; set; }
    public string EmailAddress { get; set; }
    public bool IsConnected { get; set; }
    public bool IsSucceed { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Profile sections read from the server; empty on failure, with the reply text in Message.
/// </summary>
public class ProfileEventArgs : EventArgs
{
    public ProfileEventArgs(Profile[] profiles, bool isSucceed)
    {
        Profiles = profiles;
        IsSucceed = isSucceed;
    }

    public ProfileEventArgs(string message, bool isSucceed)
    {
        Profiles = new Profile[0];
        Message = message;
        IsSucceed = isSucceed;
    }

    public Profile[] Profiles { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// Named by NotificationEventHandler (EventHandlers.cs); no file raises it.
/// </summary>
public class NotificationEventArgs : EventArgs
{
}

/// <summary>
/// Named by RegisterApplicationEventHandler (EventHandlers.cs); no file raises it.
/// </summary>
public class RegisterApplicationEventArgs : EventArgs
{
}

/// <summary>
/// A push registration reply: the registration id, or on failure the reply text in Message.
/// </summary>
public class PushNotificationRegistrationEventArgs : EventArgs
{
    public PushNotificationRegistrationEventArgs(string registrationID, bool isSucceed, string message)
    {
        RegistrationID = registrationID;
        IsSucceed = isSucceed;
        Message = message;
    }

    public PushNotificationRegistrationEventArgs(bool isSucceed, string message)
    {
        IsSucceed = isSucceed;
        Message = message;
    }

    public string RegistrationID { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// A created or updated achievement's id, or on failure the reply text in Message.
/// </summary>
public class CreateAchievementEventArgs : EventArgs
{
    public CreateAchievementEventArgs(string achievementID, bool isSucceed)
    {
        AchievementID = achievementID;
        IsSucceed = isSucceed;
    }

    public CreateAchievementEventArgs(bool isSucceed, string message)
    {
        IsSucceed = isSucceed;
        Message = message;
    }

    public string AchievementID { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// The achievement list; empty on failure, with the reply text in Message.
/// </summary>
public class GetAchievementsEventArgs : EventArgs
{
    public GetAchievementsEventArgs(Achievement[] achievements, bool isSucceed)
    {
        Achievements = achievements;
        IsSucceed = isSucceed;
    }

    public GetAchievementsEventArgs(string message, bool isSucceed)
    {
        Achievements = new Achievement[0];
        Message = message;
        IsSucceed = isSucceed;
    }

    public Achievement[] Achievements { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// The friend list; empty on failure, with the reply text in Message.
/// </summary>
public class GetFriendEventArgs : EventArgs
{
    public GetFriendEventArgs(Friend[] friends, bool isSucceed)
    {
        Friends = friends;
        IsSucceed = isSucceed;
    }

    public GetFriendEventArgs(string message, bool isSucceed)
    {
        Friends = new Friend[0];
        Message = message;
        IsSucceed = isSucceed;
    }

    public Friend[] Friends { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// The incoming friend requests; empty on failure, with the reply text in Message.
/// </summary>
public class GetFriendRequestEventArgs : EventArgs
{
    public GetFriendRequestEventArgs(IncomingFriendRequest[] requests, bool isSucceed)
    {
        Requests = requests;
        IsSucceed = isSucceed;
    }

    public GetFriendRequestEventArgs(string message, bool isSucceed)
    {
        Requests = new IncomingFriendRequest[0];
        Message = message;
        IsSucceed = isSucceed;
    }

    public IncomingFriendRequest[] Requests { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// Leaderboard entries in the server's order (best first); empty on failure, with the reply text
/// in Message.
/// </summary>
public class GetScoresEventArgs : EventArgs
{
    public GetScoresEventArgs(Score[] scores, bool isSucceed)
    {
        Scores = scores;
        IsSucceed = isSucceed;
    }

    public GetScoresEventArgs(string message, bool isSucceed)
    {
        Scores = new Score[0];
        Message = message;
        IsSucceed = isSucceed;
    }

    public Score[] Scores { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}

/// <summary>
/// How many scores a leaderboard holds; 0 on failure, with the reply text in Message.
/// </summary>
public class GetLeaderboardsScoreCountEventArgs : EventArgs
{
    public GetLeaderboardsScoreCountEventArgs(int scoreCount, bool isSucceed)
    {
        ScoreCount = scoreCount;
        IsSucceed = isSucceed;
    }

    public GetLeaderboardsScoreCountEventArgs(string message, bool isSucceed)
    {
        Message = message;
        IsSucceed = isSucceed;
    }

    public int ScoreCount { get; private set; }
    public bool IsSucceed { get; private set; }
    public string Message { get; private set; }
}
