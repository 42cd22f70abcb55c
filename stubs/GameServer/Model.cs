// Stand-in for the game's server: the records it keeps in memory, and its clock.
using System;
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>
    /// The server's "now": the machine's time plus what a test has moved it forward by.
    /// </summary>
    public sealed class ServerClock
    {
        private TimeSpan _offset;

        public DateTime Now
        {
            get { return DateTime.Now + _offset; }
        }

        public void Advance(TimeSpan amount)
        {
            _offset += amount;
        }
    }

    public sealed class Account
    {
        public string Id;
        public string FullName = string.Empty;
        public string Email;
        public string Password;
        public string Picture = string.Empty;
        public DateTime CreationTime;
        public DateTime UpdateTime;
        public int Experience;
        public int Tokens;
        public DateTime LastCoinIncrement;
        /// <summary>Profile section name -> its keys and values.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> Sections = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Provider name -> the user id at that provider.</summary>
        public readonly Dictionary<string, string> Providers = new Dictionary<string, string>();
        public readonly HashSet<string> UnlockedAchievements = new HashSet<string>();
        public readonly List<InboxMessage> Messages = new List<InboxMessage>();
    }

    public sealed class Session
    {
        public string Id;
        public string AccountId;
        public DateTime Expires;
    }

    public sealed class BroadcasterToken
    {
        public string Token;
        public string UserId;
        public DateTime Expires;
    }

    public sealed class Tournament
    {
        public int Id;
        public DateTime StartTime;
        public DateTime EndTime;
        /// <summary>Device id -> the account that played this tournament on it.</summary>
        public readonly Dictionary<string, string> Devices = new Dictionary<string, string>();

        public string LeaderboardId
        {
            get { return "tournament_" + Id; }
        }
    }

    public sealed class Match
    {
        public int Id;
        public int TournamentId;
        public string AccountId;
        public string DeviceId;
        public int CurrentTurnIndex;
        public readonly SortedDictionary<int, RoundStat> Rounds = new SortedDictionary<int, RoundStat>();
    }

    public sealed class RoundStat
    {
        public int Score;
        public int TimeMs;
    }

    public sealed class LeaderboardEntry
    {
        public string AccountId;
        public int Value;
        public DateTime PostedAt;
    }

    public sealed class InboxMessage
    {
        public int Id;
        public DateTime Day;
        public bool IsRead;
        public string Title;
        public string Text;
    }

    /// <summary>One side of a friendship: AccountId's link to FriendId.</summary>
    public sealed class FriendLink
    {
        public string AccountId;
        public string FriendId;
        public string Nickname;
        public string PrivacyLevel;
        public string ListId;
        public DateTime Created;
    }

    public sealed class FriendRequestRecord
    {
        public string RequesterId;
        public string RecipientId;
        public string Message;
        public string Nickname;
        public string PrivacyLevel;
        public string ListId;
        public DateTime Created;
    }

    public sealed class PushRegistration
    {
        public string Id;
        public string AccountId;
        public List<string> Channels;
    }

    /// <summary>A billing buy button; nothing ever pays it.</summary>
    public sealed class BillingButton
    {
        public string Id;
        public string PricepointId;
    }

    public sealed class AdImpression
    {
        public int Id;
        /// <summary>Hits on the ad's click-stat URLs (click-stat1 when shown, click-stat2 when clicked).</summary>
        public int Stats;
    }
}
