// Stand-in for the game's server: settings an operator (or a test) can change before starting it.
using System;

namespace GameServer
{
    /// <summary>
    /// Settings of one server instance. Every value has a working default.
    /// </summary>
    public sealed class ServerOptions
    {
        /// <summary>
        /// Tokens a new account starts with. The client grants its own one-time 350 tokens to a new
        /// guest (offline_tokens, synced through /tbg/rewardplayer), so the server adds none by default.
        /// </summary>
        public int StartingTokens { get; set; } = 0;

        /// <summary>
        /// How long a session stays valid after its last use (an unknown or expired one gets the 405 SessionExpiredException).
        /// </summary>
        public TimeSpan SessionLifetime { get; set; } = TimeSpan.FromDays(7);

        /// <summary>
        /// How long a broadcaster access token stays valid after it was issued.
        /// </summary>
        public TimeSpan BroadcasterTokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// How long before the server start the first tournament began.
        /// </summary>
        public TimeSpan FirstTournamentStartedAgo { get; set; } = TimeSpan.FromDays(1);

        /// <summary>
        /// Length of every tournament; when one ends the next one starts at its end time.
        /// </summary>
        public TimeSpan TournamentDuration { get; set; } = TimeSpan.FromDays(3);

        /// <summary>
        /// File with the tournament questions; null uses the copy built into the server (Data/tournament_questions.txt).
        /// </summary>
        public string TournamentQuestionsFile { get; set; }

        /// <summary>
        /// Host name written into the pack and picture URLs the server lists.
        /// </summary>
        public string GameHost { get; set; } = "quiz-backend.example";

        /// <summary>
        /// Host name written into the ad image URLs.
        /// </summary>
        public string AdsHost { get; set; } = "ads.example";

        /// <summary>
        /// Host name written into the billing (Allopass) buy URLs.
        /// </summary>
        public string BillingHost { get; set; } = "api.allopass.com";

        /// <summary>
        /// Writes one line per request to the console.
        /// </summary>
        public bool LogRequests { get; set; }
    }
}
