// Stand-in for the game's server: everything it knows, kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// The server's whole state. Requests are handled one at a time under a lock on this object.
    /// </summary>
    public sealed class ServerState
    {
        public static readonly TimeSpan SessionLifetime = TimeSpan.FromDays(7);
        public static readonly TimeSpan BroadcasterTokenLifetime = TimeSpan.FromHours(1);
        public static readonly TimeSpan TournamentDuration = TimeSpan.FromDays(3);

        public readonly ServerClock Clock = new ServerClock();
        public readonly string ResourcesDir;

        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, BroadcasterToken> BroadcasterTokens = new Dictionary<string, BroadcasterToken>();
        /// <summary>Password reset request id -> account id.</summary>
        public readonly Dictionary<string, string> PasswordResets = new Dictionary<string, string>();
        public readonly List<Tournament> Tournaments = new List<Tournament>();
        public readonly Dictionary<int, Match> Matches = new Dictionary<int, Match>();
        /// <summary>Leaderboard id -> account id -> best entry.</summary>
        public readonly Dictionary<string, Dictionary<string, LeaderboardEntry>> Leaderboards = new Dictionary<string, Dictionary<string, LeaderboardEntry>>();
        /// <summary>The achievements as /achievement_list lists them, without the caller's unlocked flag.</summary>
        public readonly List<JsonObject> Achievements = new List<JsonObject>();
        public readonly List<FriendLink> Friends = new List<FriendLink>();
        public readonly List<FriendRequestRecord> FriendRequests = new List<FriendRequestRecord>();
        public readonly Dictionary<string, PushRegistration> PushRegistrations = new Dictionary<string, PushRegistration>();
        public readonly Dictionary<string, BillingButton> BillingButtons = new Dictionary<string, BillingButton>();
        public readonly Dictionary<int, AdImpression> AdImpressions = new Dictionary<int, AdImpression>();

        /// <summary>
        /// The first tournament began a day ago. The achievements come from AchievementsDescription.txt:
        /// records split by ';', fields by '|': [0] code, [1] points, [2] title, [4] locked text, [6] unlocked text.
        /// </summary>
        public ServerState(string resourcesDir)
        {
            ResourcesDir = resourcesDir;
            DateTime start = TruncateToSecond(Clock.Now - TimeSpan.FromDays(1));
            AddTournament(start);
            string text = File.ReadAllText(Path.Combine(resourcesDir, "AchievementsDescription.txt"));
            foreach (string record in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] fields = record.Split('|');
                Achievements.Add(AchievementRoutes.Definition(fields[0], fields[1], "false", French(fields[2]), French(fields[4]), French(fields[6])));
            }
        }

        private static JsonArray French(string text)
        {
            return new JsonArray(new JsonObject { ["locale"] = "fr", ["content"] = text });
        }

        /// <summary>
        /// Text of a file under Data/ built into the server.
        /// </summary>
        public static string ReadDataFile(string name)
        {
            using (StreamReader reader = new StreamReader(typeof(ServerState).Assembly.GetManifestResourceStream("GameServer.Data." + name)))
            {
                return reader.ReadToEnd();
            }
        }

        public static string Time(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Tournament times are whole seconds, as the client reads them back.</summary>
        private static DateTime TruncateToSecond(DateTime time)
        {
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
        }

        public static string NewSecret()
        {
            return Guid.NewGuid().ToString("N");
        }

        public Account CreateAccount(string fullName, string email, string password)
        {
            DateTime now = Clock.Now;
            Account account = new Account
            {
                Id = (100001 + Accounts.Count).ToString(CultureInfo.InvariantCulture),
                FullName = fullName ?? string.Empty,
                Email = email,
                Password = password,
                CreationTime = now,
                UpdateTime = now,
                LastCoinIncrement = now
            };
            Accounts[account.Id] = account;
            return account;
        }

        public Account FindAccountByEmail(string email)
        {
            return Accounts.Values.FirstOrDefault(a => a.Email == email);
        }

        public Account FindAccountByProvider(string provider, string providerUserId)
        {
            return Accounts.Values.FirstOrDefault(a => a.Providers.GetValueOrDefault(provider) == providerUserId);
        }

        public Session CreateSession(Account account)
        {
            Session session = new Session { Id = NewSecret(), AccountId = account.Id, Expires = Clock.Now + SessionLifetime };
            Sessions[session.Id] = session;
            return session;
        }

        /// <summary>
        /// The session if it is known and not expired; each use pushes its expiry forward.
        /// </summary>
        public Session FindLiveSession(string sessionId)
        {
            Session session = Sessions.GetValueOrDefault(sessionId);
            if (session == null || session.Expires <= Clock.Now)
            {
                return null;
            }
            session.Expires = Clock.Now + SessionLifetime;
            return session;
        }

        public BroadcasterToken IssueBroadcasterToken(string userId)
        {
            BroadcasterToken token = new BroadcasterToken { Token = NewSecret(), UserId = userId, Expires = Clock.Now + BroadcasterTokenLifetime };
            BroadcasterTokens[token.Token] = token;
            return token;
        }

        /// <summary>
        /// The token if it is known and not expired.
        /// </summary>
        public BroadcasterToken FindBroadcasterToken(string token)
        {
            BroadcasterToken found = BroadcasterTokens.GetValueOrDefault(token ?? string.Empty);
            return found != null && found.Expires > Clock.Now ? found : null;
        }

        private Tournament AddTournament(DateTime start)
        {
            Tournament tournament = new Tournament { Id = Tournaments.Count + 1, StartTime = start, EndTime = start + TournamentDuration };
            Tournaments.Add(tournament);
            return tournament;
        }

        /// <summary>
        /// The running tournament; when the last one has ended the next one starts at its end time.
        /// </summary>
        public Tournament CurrentTournament()
        {
            Tournament current = Tournaments[Tournaments.Count - 1];
            while (current.EndTime <= Clock.Now)
            {
                current = AddTournament(current.EndTime);
            }
            return current;
        }

        /// <summary>
        /// Entries best first: higher value, then the earlier post.
        /// </summary>
        public List<LeaderboardEntry> RankedEntries(string leaderboardId)
        {
            Dictionary<string, LeaderboardEntry> board = Leaderboards.GetValueOrDefault(leaderboardId);
            return board == null ? new List<LeaderboardEntry>() : board.Values.OrderByDescending(e => e.Value).ThenBy(e => e.PostedAt).ToList();
        }

        /* ---------------------------------------------------------------- for tests */

        public Account GetAccount(string accountId)
        {
            return Accounts.GetValueOrDefault(accountId);
        }

        public Account GetAccountByEmail(string email)
        {
            return FindAccountByEmail(email);
        }

        public IEnumerable<Account> GetAccounts()
        {
            return Accounts.Values;
        }

        /// <summary>
        /// Ends the running tournament now and starts the next one.
        /// </summary>
        public void StartNextTournament()
        {
            lock (this)
            {
                DateTime now = TruncateToSecond(Clock.Now);
                CurrentTournament().EndTime = now;
                AddTournament(now);
            }
        }
    }
}
