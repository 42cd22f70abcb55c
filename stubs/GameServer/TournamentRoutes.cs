// Stand-in for the game's server: game settings, the running tournament and the players' matches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /tbg/gamedata/get and /tbg/match/* (TurnBasedGameServices.cs, TournamentEntity.cs, TournamentProgressEntity.cs).
    /// </summary>
    public static class TournamentRoutes
    {
        /// <summary>
        /// The tournaments' GameSpecificData: "questions" = the meaningful lines of Data/tournament_questions.txt
        /// (the round type, then id;round;segments;averageTime;category;hint lines); for a Picture round,
        /// "imageLinks" = the picture of each special (?) piece.
        /// </summary>
        private static readonly string GameSpecificData = BuildGameSpecificData();

        public static void Register(Router router)
        {
            router.Add("GET", "/tbg/gamedata/get", true, GetGameData);
            router.Add("POST", "/tbg/match/create", true, CreateMatch);
            router.Add("GET", "/tbg/match/list", true, ListMatches);
            router.Add("GET", "/tbg/match/info", true, r => ApiResult.Ok(MatchObject(MatchOf(r))));
            router.Add("POST", "/tbg/match/startturn", true, r => ApiResult.Ok(MatchObject(MatchOf(r))));
            router.Add("POST", "/tbg/match/endturn", true, EndTurn);
        }

        private static string BuildGameSpecificData()
        {
            List<string> questions = ServerState.ReadDataFile("tournament_questions.txt").Split('\n', StringSplitOptions.TrimEntries)
                .Where(line => line.Length > 0 && !line.StartsWith("//")).ToList();
            IEnumerable<string> pictures = new string[0];
            if (questions[0] == "Picture" || questions[0] == "Image")
            {
                // Segments: pieces joined by '|' after an optional !ORDER! prefix; "?piece" is special, "piece#" focused.
                pictures = questions.Skip(1).Select(line => line.Split(';')[2]).SelectMany(segments => segments.Substring(segments.LastIndexOf('!') + 1).Split('|'))
                    .Where(piece => piece.StartsWith("?")).Select(piece => "http://quiz-backend.example/files/HarryPictures/" + piece.Trim('?', '#') + ".png").Distinct();
            }
            return new JsonObject
            {
                ["imageLinks"] = new JsonArray(pictures.Select(link => (JsonNode)link).ToArray()),
                ["questions"] = new JsonArray(questions.Select(line => (JsonNode)line).ToArray())
            }.ToJsonString();
        }

        /// <summary>
        /// {"Settings":&lt;Config/gameconfig.json, read at each request&gt;,"ServerTime":"..","Tournaments":[the running one]}.
        /// </summary>
        private static ApiResult GetGameData(ApiRequest r)
        {
            Tournament tournament = r.State.CurrentTournament();
            return ApiResult.Ok(new JsonObject
            {
                ["Settings"] = JsonNode.Parse(File.ReadAllText(Path.Combine(r.State.ResourcesDir, "Config", "gameconfig.json"))),
                ["ServerTime"] = ServerState.Time(r.Now),
                ["Tournaments"] = new JsonArray(new JsonObject
                {
                    ["ID"] = tournament.Id,
                    ["LeaderboardId"] = tournament.LeaderboardId,
                    ["StartTime"] = ServerState.Time(tournament.StartTime),
                    ["EndTime"] = ServerState.Time(tournament.EndTime),
                    // A JSON text, not an object.
                    ["GameSpecificData"] = GameSpecificData
                })
            });
        }

        /// <summary>
        /// A match as TournamentProgressEntity reads it: round_stats values are texts.
        /// </summary>
        private static JsonObject MatchObject(Match match)
        {
            JsonObject roundStats = new JsonObject();
            foreach (KeyValuePair<int, RoundStat> round in match.Rounds)
            {
                roundStats["round_" + round.Key] = new JsonObject { ["score"] = round.Value.Score.ToString(), ["time_ms"] = round.Value.TimeMs.ToString() };
            }
            return new JsonObject
            {
                ["ID"] = match.Id,
                ["CurrentTurnIndex"] = match.CurrentTurnIndex,
                ["CurrentPlayerID"] = int.Parse(match.AccountId),
                ["GameSpecificData"] = new JsonObject { ["round_stats"] = roundStats }
            };
        }

        private static Match MatchOf(ApiRequest r)
        {
            return r.State.Matches[int.Parse(r.Param("match_id"))];
        }

        /// <summary>
        /// {tournament, app_specific_data:{device_id}, ...}: the caller's match of that tournament (made once).
        /// A device that another account already used in this tournament gets 403 "Tournament already played on this device.".
        /// </summary>
        private static ApiResult CreateMatch(ApiRequest r)
        {
            int tournamentId = int.Parse(r.Param("tournament"));
            Tournament tournament = r.State.Tournaments.First(t => t.Id == tournamentId);
            string deviceId = r.Body["app_specific_data"]["device_id"].ToString();
            Match match = r.State.Matches.Values.FirstOrDefault(m => m.TournamentId == tournamentId && m.AccountId == r.Account.Id);
            if (match == null)
            {
                if (tournament.Devices.GetValueOrDefault(deviceId, r.Account.Id) != r.Account.Id)
                {
                    return ApiResult.Error(403, "Tournament already played on this device.");
                }
                match = new Match { Id = r.State.Matches.Count + 1, TournamentId = tournamentId, AccountId = r.Account.Id, DeviceId = deviceId };
                r.State.Matches[match.Id] = match;
                tournament.Devices[deviceId] = r.Account.Id;
            }
            return ApiResult.Ok(MatchObject(match));
        }

        /// <summary>
        /// ?TournamentID=n -> the caller's matches of that tournament.
        /// </summary>
        private static ApiResult ListMatches(ApiRequest r)
        {
            int tournamentId = int.Parse(r.Param("TournamentID"));
            IEnumerable<Match> matches = r.State.Matches.Values.Where(m => m.AccountId == r.Account.Id && m.TournamentId == tournamentId);
            return ApiResult.Ok(new JsonArray(matches.Select(m => (JsonNode)MatchObject(m)).ToArray()));
        }

        /// <summary>
        /// {match_id, app_specific_data:{score, time_ms}}: stores round_&lt;CurrentTurnIndex&gt; and moves to the next round.
        /// </summary>
        private static ApiResult EndTurn(ApiRequest r)
        {
            Match match = MatchOf(r);
            JsonNode appData = r.Body["app_specific_data"];
            match.Rounds[match.CurrentTurnIndex] = new RoundStat { Score = int.Parse(appData["score"].ToString()), TimeMs = int.Parse(appData["time_ms"].ToString()) };
            match.CurrentTurnIndex++;
            return ApiResult.Ok(MatchObject(match));
        }
    }
}
