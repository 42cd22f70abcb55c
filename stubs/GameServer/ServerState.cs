// Stand-in for the game's server: everything it knows, kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    /// <summary>
    /// The server's whole state. Request handlers run one at a time under <see cref="Sync"/>; the
    /// public methods meant for tests and operators take the same lock.
    /// </summary>
    public sealed class ServerState
    {
        public const string ApplicationId = "1";
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        public readonly object Sync = new object();
        public readonly ServerClock Clock = new ServerClock();
        public readonly ServerOptions Options;
        public readonly string ResourcesDir;

        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.Ordinal);
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>(StringComparer.Ordinal);
        public readonly Dictionary<string, BroadcasterToken> BroadcasterTokens = new Dictionary<string, BroadcasterToken>(StringComparer.Ordinal);
        public readonly List<Tournament> Tournaments = new List<Tournament>();
        public readonly Dictionary<int, Match> Matches = new Dictionary<int, Match>();
        /// <summary>Leaderboard id -> account id -> best entry.</summary>
        public readonly Dictionary<string, Dictionary<string, LeaderboardEntry>> Leaderboards = new Dictionary<string, Dictionary<string, LeaderboardEntry>>(StringComparer.Ordinal);
        public readonly List<AchievementDefinition> Achievements = new List<AchievementDefinition>();
        /// <summary>Account id -> friend id -> link.</summary>
        public readonly Dictionary<string, Dictionary<string, FriendLink>> Friends = new Dictionary<string, Dictionary<string, FriendLink>>(StringComparer.Ordinal);
        public readonly List<FriendRequestRecord> FriendRequests = new List<FriendRequestRecord>();
        public readonly Dictionary<string, PushRegistration> PushRegistrations = new Dictionary<string, PushRegistration>(StringComparer.Ordinal);
        public readonly Dictionary<string, PasswordResetRequest> PasswordResets = new Dictionary<string, PasswordResetRequest>(StringComparer.Ordinal);
        public readonly Dictionary<string, BillingButton> BillingButtons = new Dictionary<string, BillingButton>(StringComparer.Ordinal);
        public readonly Dictionary<int, AdImpression> AdImpressions = new Dictionary<int, AdImpression>();
        public readonly Dictionary<string, int> Launches = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private readonly string _tournamentRoundType;
        private readonly List<string> _tournamentLines;
        private bool _achievementsLoaded;
        private int _nextAccountNumber = 100001;
        private int _nextMatchId = 1;
        private int _nextMessageId = 1;
        private int _nextAdId = 1;
        private int _nextPushId = 1;
        private int _nextBillingId = 1;

        public ServerState(string resourcesDir, ServerOptions options)
        {
            Options = options ?? new ServerOptions();
            ResourcesDir = Path.GetFullPath(resourcesDir ?? ".");

            string questionsText = Options.TournamentQuestionsFile != null
                ? File.ReadAllText(Options.TournamentQuestionsFile)
                : ReadDataFile("tournament_questions.txt");
            ParseTournamentQuestions(questionsText, out _tournamentRoundType, out _tournamentLines);

            DateTime now = Clock.Now;
            DateTime start = TruncateToSecond(now - Options.FirstTournamentStartedAgo);
            AddTournament(start, start + Options.TournamentDuration);
            LoadAchievementsIfPresent();
        }

        /* ---------------------------------------------------------------- data files */

        /// <summary>
        /// Text of a file under Data/ built into the server.
        /// </summary>
        public static string ReadDataFile(string name)
        {
            Assembly assembly = typeof(ServerState).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream("GameServer.Data." + name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Built-in data file is missing: Data/" + name);
                }
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public string ResourcePath(params string[] parts)
        {
            return Path.Combine(new[] { ResourcesDir }.Concat(parts).ToArray());
        }

        /// <summary>
        /// First meaningful line = the round type; then question lines id;round;segments;averageTime;category;hint.
        /// Empty lines and lines starting with // are skipped.
        /// </summary>
        public static void ParseTournamentQuestions(string text, out string roundType, out List<string> lines)
        {
            roundType = null;
            lines = new List<string>();
            int lineNumber = 0;
            foreach (string rawLine in text.Replace("\r\n", "\n").Split('\n'))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("//"))
                {
                    continue;
                }
                if (roundType == null)
                {
                    roundType = line;
                    continue;
                }
                string[] fields = line.Split(';');
                int round;
                if (fields.Length != 6 || !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out round) || round < 1 || round > 3)
                {
                    throw new InvalidDataException("Tournament question line " + lineNumber + " is not id;round(1-3);segments;averageTime;category;hint: " + line);
                }
                lines.Add(line);
            }
            if (roundType == null || lines.Count == 0)
            {
                throw new InvalidDataException("The tournament questions hold no round type or no question line.");
            }
        }

        /* ---------------------------------------------------------------- accounts and sessions */

        public static string HashPassword(string password)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public static string NewSecret()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        public Account CreateAccount(string fullName, string email, string password, string accountType, string gender)
        {
            DateTime now = Clock.Now;
            Account account = new Account();
            account.Number = _nextAccountNumber++;
            account.Id = account.Number.ToString(CultureInfo.InvariantCulture);
            account.FullName = fullName ?? string.Empty;
            account.Email = email ?? string.Empty;
            account.PasswordHash = password == null ? string.Empty : HashPassword(password);
            account.AccountType = string.IsNullOrEmpty(accountType) ? "standard" : accountType;
            account.Gender = gender ?? string.Empty;
            account.CreationTime = now;
            account.UpdateTime = now;
            account.LastCoinIncrement = now;
            account.Tokens = Math.Max(0, Options.StartingTokens);
            Accounts[account.Id] = account;
            return account;
        }

        public Account FindAccountByEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }
            return Accounts.Values.FirstOrDefault(a => a.Email.Length > 0 && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public Account FindAccountByProvider(string provider, string providerUserId)
        {
            if (string.IsNullOrEmpty(provider) || string.IsNullOrEmpty(providerUserId))
            {
                return null;
            }
            foreach (Account account in Accounts.Values)
            {
                string attached;
                if (account.Providers.TryGetValue(provider, out attached) && attached == providerUserId)
                {
                    return account;
                }
            }
            return null;
        }

        public Session CreateSession(Account account)
        {
            DateTime now = Clock.Now;
            Session session = new Session
            {
                Id = NewSecret(),
                AccountId = account.Id,
                Created = now,
                Expires = now + Options.SessionLifetime
            };
            Sessions[session.Id] = session;
            return session;
        }

        /// <summary>
        /// The session if it is known and not expired; each use pushes its expiry forward.
        /// </summary>
        public Session FindLiveSession(string sessionId)
        {
            Session session;
            if (!Sessions.TryGetValue(sessionId, out session))
            {
                return null;
            }
            DateTime now = Clock.Now;
            if (session.Expires <= now)
            {
                Sessions.Remove(sessionId);
                return null;
            }
            session.Expires = now + Options.SessionLifetime;
            return session;
        }

        public bool HasLiveSession(Account account)
        {
            DateTime now = Clock.Now;
            return Sessions.Values.Any(s => s.AccountId == account.Id && s.Expires > now);
        }

        /* ---------------------------------------------------------------- broadcaster tokens */

        public BroadcasterToken IssueBroadcasterToken(string userId)
        {
            DateTime now = Clock.Now;
            BroadcasterToken token = new BroadcasterToken
            {
                Token = NewSecret() + NewSecret(),
                UserId = userId,
                Issued = now,
                Expires = now + Options.BroadcasterTokenLifetime
            };
            BroadcasterTokens[token.Token] = token;
            return token;
        }

        /// <summary>
        /// The token if it is known, not revoked, not expired and (when a user id is given) that user's.
        /// </summary>
        public BroadcasterToken FindValidBroadcasterToken(string token, string userId)
        {
            BroadcasterToken found;
            if (string.IsNullOrEmpty(token) || !BroadcasterTokens.TryGetValue(token, out found))
            {
                return null;
            }
            if (found.Revoked || found.Expires <= Clock.Now)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(userId) && userId != found.UserId)
            {
                return null;
            }
            return found;
        }

        /* ---------------------------------------------------------------- tournaments */

        private Tournament AddTournament(DateTime start, DateTime end)
        {
            Tournament tournament = new Tournament();
            tournament.Id = Tournaments.Count == 0 ? 1 : Tournaments[Tournaments.Count - 1].Id + 1;
            tournament.LeaderboardId = "tournament_" + tournament.Id.ToString(CultureInfo.InvariantCulture);
            tournament.StartTime = start;
            tournament.EndTime = end;
            tournament.RoundType = _tournamentRoundType;
            tournament.QuestionLines = new List<string>(_tournamentLines);
            tournament.ImageLinks = BuildImageLinks(_tournamentRoundType, _tournamentLines);
            Tournaments.Add(tournament);
            return tournament;
        }

        /// <summary>
        /// For a picture round, the URL of the picture of each special (?) piece; none otherwise.
        /// </summary>
        private List<string> BuildImageLinks(string roundType, List<string> lines)
        {
            List<string> links = new List<string>();
            if (roundType != "Picture" && roundType != "Image")
            {
                return links;
            }
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines)
            {
                string segments = line.Split(';')[2];
                if (segments.StartsWith("!"))
                {
                    segments = segments.TrimStart('!');
                    segments = segments.Substring(segments.IndexOf('!') + 1);
                }
                foreach (string piece in segments.Split('|'))
                {
                    if (piece.StartsWith("?"))
                    {
                        string name = piece.TrimStart('?').TrimEnd('#');
                        if (seen.Add(name))
                        {
                            links.Add("http://" + Options.GameHost + "/files/HarryPictures/" + name + ".png");
                        }
                    }
                }
            }
            return links;
        }

        /// <summary>
        /// The running tournament; when the last one has ended the next one starts at its end time.
        /// </summary>
        public Tournament CurrentTournament()
        {
            DateTime now = Clock.Now;
            Tournament current = Tournaments[Tournaments.Count - 1];
            while (current.EndTime <= now)
            {
                current = AddTournament(current.EndTime, current.EndTime + Options.TournamentDuration);
            }
            return current;
        }

        public Tournament FindTournament(int id)
        {
            CurrentTournament();
            return Tournaments.FirstOrDefault(t => t.Id == id);
        }

        /* ---------------------------------------------------------------- leaderboards */

        /// <summary>
        /// Entries best first: higher value, then the earlier post.
        /// </summary>
        public List<LeaderboardEntry> RankedEntries(string leaderboardId)
        {
            Dictionary<string, LeaderboardEntry> board;
            if (!Leaderboards.TryGetValue(leaderboardId ?? string.Empty, out board))
            {
                return new List<LeaderboardEntry>();
            }
            return board.Values.OrderByDescending(e => e.Value).ThenBy(e => e.PostedAt).ThenBy(e => e.AccountId, StringComparer.Ordinal).ToList();
        }

        /* ---------------------------------------------------------------- achievements */

        /// <summary>
        /// Builds the achievement list from AchievementsDescription.txt the first time the file is there:
        /// records split by ';', fields by '|': [0] id and code, [1] points, [2] title, [4] locked text, [6] unlocked text.
        /// </summary>
        public void LoadAchievementsIfPresent()
        {
            if (_achievementsLoaded)
            {
                return;
            }
            string path = ResourcePath("AchievementsDescription.txt");
            if (!File.Exists(path))
            {
                return;
            }
            _achievementsLoaded = true;
            string text = File.ReadAllText(path).TrimStart('\uFEFF');
            foreach (string rawRecord in text.Split(';'))
            {
                string record = rawRecord.Trim();
                if (record.Length == 0)
                {
                    continue;
                }
                string[] fields = record.Split('|');
                if (fields.Length < 7)
                {
                    Console.Error.WriteLine("GameServer: achievement record skipped (fewer than 7 fields): " + record);
                    continue;
                }
                string code = fields[0].Trim();
                if (Achievements.Any(a => a.Code == code))
                {
                    continue;
                }
                int points;
                ApiRequest.TryInt(fields[1], out points);
                AchievementDefinition definition = new AchievementDefinition
                {
                    Code = code,
                    Id = code,
                    Value = points
                };
                definition.Titles.Add(new LocalizedText { Locale = "fr", Content = fields[2].Trim() });
                definition.DescriptionsBefore.Add(new LocalizedText { Locale = "fr", Content = fields[4].Trim() });
                definition.DescriptionsAfter.Add(new LocalizedText { Locale = "fr", Content = fields[6].Trim() });
                Achievements.Add(definition);
            }
        }

        /* ---------------------------------------------------------------- id counters */

        public int NextMatchId()
        {
            return _nextMatchId++;
        }

        public int NextMessageId()
        {
            return _nextMessageId++;
        }

        public int NextAdId()
        {
            return _nextAdId++;
        }

        public string NextPushId()
        {
            return "push_" + (_nextPushId++).ToString(CultureInfo.InvariantCulture);
        }

        public string NextBillingId()
        {
            return (_nextBillingId++).ToString("D6", CultureInfo.InvariantCulture);
        }

        public static string FormatTime(DateTime time)
        {
            return time.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime TruncateToSecond(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        /* ---------------------------------------------------------------- for tests and operators */

        public TournamentSnapshot GetCurrentTournament()
        {
            lock (Sync)
            {
                return Snapshot(CurrentTournament());
            }
        }

        /// <summary>
        /// Ends the running tournament now and starts the next one.
        /// </summary>
        public TournamentSnapshot StartNextTournament()
        {
            lock (Sync)
            {
                Tournament current = CurrentTournament();
                DateTime now = TruncateToSecond(Clock.Now);
                current.EndTime = now;
                return Snapshot(AddTournament(now, now + Options.TournamentDuration));
            }
        }

        /// <summary>
        /// Expires every broadcaster token of a user (as when the broadcaster revokes them).
        /// </summary>
        public int ExpireBroadcasterTokens(string userId)
        {
            lock (Sync)
            {
                int count = 0;
                foreach (BroadcasterToken token in BroadcasterTokens.Values)
                {
                    if (token.UserId == userId && !token.Revoked)
                    {
                        token.Revoked = true;
                        count++;
                    }
                }
                return count;
            }
        }

        public AccountSnapshot GetAccount(string accountId)
        {
            lock (Sync)
            {
                Account account;
                return Accounts.TryGetValue(accountId ?? string.Empty, out account) ? Snapshot(account) : null;
            }
        }

        public AccountSnapshot GetAccountByEmail(string email)
        {
            lock (Sync)
            {
                Account account = FindAccountByEmail(email);
                return account == null ? null : Snapshot(account);
            }
        }

        public IReadOnlyList<AccountSnapshot> GetAccounts()
        {
            lock (Sync)
            {
                return Accounts.Values.OrderBy(a => a.Number).Select(Snapshot).ToList();
            }
        }

        public int GetLaunchCount(string platform)
        {
            lock (Sync)
            {
                int count;
                return Launches.TryGetValue(platform, out count) ? count : 0;
            }
        }

        private static AccountSnapshot Snapshot(Account account)
        {
            return new AccountSnapshot
            {
                Id = account.Id,
                Email = account.Email,
                FullName = account.FullName,
                Experience = account.Experience,
                Tokens = account.Tokens,
                Picture = account.Picture,
                Providers = new Dictionary<string, string>(account.Providers, StringComparer.OrdinalIgnoreCase),
                UnlockedAchievements = account.UnlockedAchievements.ToList()
            };
        }

        private static TournamentSnapshot Snapshot(Tournament tournament)
        {
            return new TournamentSnapshot
            {
                Id = tournament.Id,
                LeaderboardId = tournament.LeaderboardId,
                StartTime = tournament.StartTime,
                EndTime = tournament.EndTime,
                RoundType = tournament.RoundType,
                QuestionLines = tournament.QuestionLines.ToList()
            };
        }
    }
}
