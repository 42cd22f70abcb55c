// Stand-in for the game's server: the records it keeps in memory.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public sealed class Account
    {
        public string Id;
        public int Number;
        public string FullName = string.Empty;
        public string Email = string.Empty;
        public string PasswordHash = string.Empty;
        public string AccountType = "standard";
        public string Gender = string.Empty;
        public string Locale = "fr";
        public DateTime CreationTime;
        public DateTime UpdateTime;
        public int Experience;
        public int Tokens;
        public DateTime LastCoinIncrement;
        public string Picture = string.Empty;
        public readonly Dictionary<string, Dictionary<string, string>> Sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        /// <summary>Provider name in lower case -> the user id at that provider.</summary>
        public readonly Dictionary<string, string> Providers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> UnlockedAchievements = new HashSet<string>(StringComparer.Ordinal);
        public readonly List<InboxMessage> Messages = new List<InboxMessage>();
    }

    public sealed class Session
    {
        public string Id;
        public string AccountId;
        public DateTime Created;
        public DateTime Expires;
    }

    public sealed class BroadcasterToken
    {
        public string Token;
        public string UserId;
        public DateTime Issued;
        public DateTime Expires;
        public bool Revoked;
    }

    public sealed class Tournament
    {
        public int Id;
        public string LeaderboardId;
        public DateTime StartTime;
        public DateTime EndTime;
        public string RoundType;
        public List<string> QuestionLines = new List<string>();
        public List<string> ImageLinks = new List<string>();
        /// <summary>Device id -> the account that played this tournament on it.</summary>
        public readonly Dictionary<string, string> Devices = new Dictionary<string, string>(StringComparer.Ordinal);
    }

    public sealed class RoundStat
    {
        public int Score;
        public int TimeMs;
    }

    public sealed class Match
    {
        public int Id;
        public int TournamentId;
        public string AccountId;
        public int PlayerId;
        public string DeviceId;
        public int MinPlayers;
        public int MaxPlayers;
        public bool IsOpen;
        public int CurrentTurnIndex;
        public bool TurnStarted;
        public DateTime CreationTime;
        public DateTime UpdateTime;
        public readonly SortedDictionary<int, RoundStat> Rounds = new SortedDictionary<int, RoundStat>();
    }

    public sealed class LeaderboardEntry
    {
        public string AccountId;
        public int Value;
        public DateTime PostedAt;
    }

    public sealed class LocalizedText
    {
        public string Locale;
        public string Content;
    }

    public sealed class AchievementDefinition
    {
        public string Code;
        public string Id;
        public int Value;
        public bool IsHidden;
        public List<LocalizedText> Titles = new List<LocalizedText>();
        public List<LocalizedText> DescriptionsBefore = new List<LocalizedText>();
        public List<LocalizedText> DescriptionsAfter = new List<LocalizedText>();
    }

    public sealed class InboxMessage
    {
        public int Id;
        public DateTime Day;
        public DateTime Created;
        public bool IsRead;
        public int Type;
        public string Title;
        public string Text;
    }

    public sealed class FriendLink
    {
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
        public string Platform;
        public string Locale;
        public List<string> Channels = new List<string>();
        public DateTime Updated;
    }

    public sealed class PasswordResetRequest
    {
        public string Id;
        public string AccountId;
        public DateTime Expires;
    }

    public sealed class BillingButton
    {
        public string Id;
        public string PricepointId;
        public string Type;
        public string Amount;
        public string Currency;
        public string CountryCode;
        public string ProductName;
        public DateTime Created;
    }

    public sealed class AdImpression
    {
        public int Id;
        public string Site;
        public string Slot;
        /// <summary>Hits on the ad's click-stat URLs (click-stat1 when shown, click-stat2 when clicked).</summary>
        public int Stats;
    }

    /// <summary>
    /// Read-only copy of an account, handed to tests and operators.
    /// </summary>
    public sealed class AccountSnapshot
    {
        public string Id { get; init; }
        public string Email { get; init; }
        public string FullName { get; init; }
        public int Experience { get; init; }
        public int Tokens { get; init; }
        public string Picture { get; init; }
        public IReadOnlyDictionary<string, string> Providers { get; init; }
        public IReadOnlyCollection<string> UnlockedAchievements { get; init; }
    }

    /// <summary>
    /// Read-only copy of a tournament.
    /// </summary>
    public sealed class TournamentSnapshot
    {
        public int Id { get; init; }
        public string LeaderboardId { get; init; }
        public DateTime StartTime { get; init; }
        public DateTime EndTime { get; init; }
        public string RoundType { get; init; }
        public IReadOnlyList<string> QuestionLines { get; init; }
    }
}
