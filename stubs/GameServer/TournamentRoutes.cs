// Stand-in for the game's server: game settings, the running tournament and the players' matches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /tbg/gamedata/get and /tbg/match/* (TurnBasedGameServices.cs, TournamentEntity.cs,
    /// TournamentProgressEntity.cs).
    /// </summary>
    public static class TournamentRoutes
    {
        /// <summary>round_0..round_3: three rounds and the bonus round.</summary>
        public const int TurnsPerMatch = 4;
        public const string DevicePlayedMessage = "Tournament already played on this device.";

        public static void Register(Router router)
        {
            router.Add("GET", "/tbg/gamedata/get", AuthMode.Required, GetGameData);
            router.Add("POST", "/tbg/match/create", AuthMode.Required, CreateMatch);
            router.Add("GET", "/tbg/match/list", AuthMode.Required, ListMatches);
            router.Add("GET", "/tbg/match/info", AuthMode.Required, MatchInfo);
            router.Add("POST", "/tbg/match/startturn", AuthMode.Required, StartTurn);
            router.Add("POST", "/tbg/match/endturn", AuthMode.Required, EndTurn);
        }

        /// <summary>
        /// GET /tbg/gamedata/get -> {"Settings":&lt;Config/gameconfig.json&gt;,"ServerTime":"..","Tournaments":[running]}.
        /// The config file is read at each request, so a changed file is served at once.
        /// </summary>
        private static ApiResult GetGameData(ApiRequest r)
        {
            JsonNode settings;
            string configPath = r.State.ResourcePath("Config", "gameconfig.json");
            if (File.Exists(configPath))
            {
                try
                {
                    settings = JsonNode.Parse(File.ReadAllText(configPath).TrimStart('\uFEFF'));
                }
                catch (JsonException exception)
                {
                    return ApiResult.Error(500, "Config/gameconfig.json is not valid JSON: " + exception.Message);
                }
                if (!(settings is JsonObject))
                {
                    return ApiResult.Error(500, "Config/gameconfig.json must hold a JSON object.");
                }
            }
            else
            {
                settings = new JsonObject { ["Levels"] = new JsonArray() };
            }

            Tournament tournament = r.State.CurrentTournament();
            JsonObject response = new JsonObject
            {
                ["Settings"] = settings,
                ["ServerTime"] = ServerState.FormatTime(r.Now),
                ["Tournaments"] = new JsonArray(TournamentObject(tournament))
            };
            return ApiResult.Ok(response);
        }

        /// <summary>
        /// A tournament as TournamentEntity reads it; GameSpecificData is a JSON text, not an object.
        /// </summary>
        public static JsonObject TournamentObject(Tournament tournament)
        {
            JsonArray questions = new JsonArray();
            questions.Add(tournament.RoundType);
            foreach (string line in tournament.QuestionLines)
            {
                questions.Add(line);
            }
            JsonArray imageLinks = new JsonArray();
            foreach (string link in tournament.ImageLinks)
            {
                imageLinks.Add(link);
            }
            JsonObject gameSpecificData = new JsonObject
            {
                ["imageLinks"] = imageLinks,
                ["questions"] = questions
            };
            return new JsonObject
            {
                ["ID"] = tournament.Id,
                ["LeaderboardId"] = tournament.LeaderboardId,
                ["Name"] = "Tournoi " + tournament.Id.ToString(CultureInfo.InvariantCulture),
                ["StartTime"] = ServerState.FormatTime(tournament.StartTime),
                ["EndTime"] = ServerState.FormatTime(tournament.EndTime),
                ["GameSpecificData"] = gameSpecificData.ToJsonString()
            };
        }

        /// <summary>
        /// A match as TournamentProgressEntity reads it; here GameSpecificData is an object whose
        /// round_stats values are texts.
        /// </summary>
        public static JsonObject MatchObject(ServerState state, Match match)
        {
            JsonObject roundStats = new JsonObject();
            foreach (KeyValuePair<int, RoundStat> round in match.Rounds)
            {
                roundStats["round_" + round.Key.ToString(CultureInfo.InvariantCulture)] = new JsonObject
                {
                    ["score"] = round.Value.Score.ToString(CultureInfo.InvariantCulture),
                    ["time_ms"] = round.Value.TimeMs.ToString(CultureInfo.InvariantCulture)
                };
            }
            Tournament tournament = state.Tournaments.FirstOrDefault(t => t.Id == match.TournamentId);
            return new JsonObject
            {
                ["ID"] = match.Id,
                ["TournamentID"] = match.TournamentId,
                ["LeaderboardId"] = tournament == null ? string.Empty : tournament.LeaderboardId,
                ["CurrentTurnIndex"] = match.CurrentTurnIndex,
                ["CurrentPlayerID"] = match.PlayerId,
                ["TurnStarted"] = match.TurnStarted,
                ["Status"] = match.CurrentTurnIndex >= TurnsPerMatch ? "finished" : "running",
                ["MinPlayers"] = match.MinPlayers,
                ["MaxPlayers"] = match.MaxPlayers,
                ["IsOpen"] = match.IsOpen,
                ["CreationTime"] = ServerState.FormatTime(match.CreationTime),
                ["UpdateTime"] = ServerState.FormatTime(match.UpdateTime),
                ["GameSpecificData"] = new JsonObject { ["round_stats"] = roundStats }
            };
        }

        /// <summary>
        /// POST /tbg/match/create {tournament, min_players, max_players, host_preferred_team, is_open,
        /// app_specific_data:{device_id}}: the caller's match of that tournament (created once). A device
        /// that another account already used in this tournament gets 403 "Tournament already played on this device.".
        /// </summary>
        private static ApiResult CreateMatch(ApiRequest r)
        {
            int tournamentId;
            if (!ApiRequest.TryInt(r.Param("tournament"), out tournamentId))
            {
                return ApiResult.Error(400, "tournament must be a tournament id.");
            }
            Tournament tournament = r.State.FindTournament(tournamentId);
            if (tournament == null)
            {
                return ApiResult.Error(404, "Unknown tournament " + tournamentId + ".");
            }
            JsonObject appData = r.BodyNode("app_specific_data") as JsonObject;
            string deviceId = appData == null ? null : ApiRequest.NodeText(appData["device_id"]);
            if (string.IsNullOrEmpty(deviceId))
            {
                return ApiResult.Error(400, "app_specific_data.device_id is required.");
            }

            Match existing = r.State.Matches.Values.FirstOrDefault(m => m.TournamentId == tournamentId && m.AccountId == r.Account.Id);
            if (existing != null)
            {
                return ApiResult.Ok(MatchObject(r.State, existing));
            }
            string deviceOwner;
            if (tournament.Devices.TryGetValue(deviceId, out deviceOwner) && deviceOwner != r.Account.Id)
            {
                return ApiResult.Error(403, DevicePlayedMessage);
            }
            DateTime now = r.Now;
            if (now < tournament.StartTime || now >= tournament.EndTime)
            {
                return ApiResult.Error(403, "Tournament is not running.");
            }

            int minPlayers;
            int maxPlayers;
            Match match = new Match
            {
                Id = r.State.NextMatchId(),
                TournamentId = tournamentId,
                AccountId = r.Account.Id,
                PlayerId = r.Account.Number,
                DeviceId = deviceId,
                MinPlayers = ApiRequest.TryInt(r.Param("min_players"), out minPlayers) ? minPlayers : 1,
                MaxPlayers = ApiRequest.TryInt(r.Param("max_players"), out maxPlayers) ? maxPlayers : 1,
                IsOpen = r.Param("is_open") == "1" || string.Equals(r.Param("is_open"), "true", StringComparison.OrdinalIgnoreCase),
                CreationTime = now,
                UpdateTime = now
            };
            r.State.Matches[match.Id] = match;
            tournament.Devices[deviceId] = r.Account.Id;
            return ApiResult.Ok(MatchObject(r.State, match));
        }

        /// <summary>
        /// GET /tbg/match/list?TournamentID=n -> the caller's matches (of that tournament).
        /// </summary>
        private static ApiResult ListMatches(ApiRequest r)
        {
            string tournamentText = r.Param("TournamentID");
            int tournamentId = 0;
            if (tournamentText != null && !ApiRequest.TryInt(tournamentText, out tournamentId))
            {
                return ApiResult.Error(400, "TournamentID must be a number.");
            }
            JsonArray list = new JsonArray();
            foreach (Match match in r.State.Matches.Values.Where(m => m.AccountId == r.Account.Id).OrderByDescending(m => m.Id))
            {
                if (tournamentText == null || match.TournamentId == tournamentId)
                {
                    list.Add(MatchObject(r.State, match));
                }
            }
            return ApiResult.Ok(list);
        }

        private static ApiResult MatchInfo(ApiRequest r)
        {
            Match match;
            ApiResult error = FindCallerMatch(r, out match);
            if (error != null)
            {
                return error;
            }
            return ApiResult.Ok(MatchObject(r.State, match));
        }

        /// <summary>
        /// POST /tbg/match/startturn {match_id, player_id}: opens the turn CurrentTurnIndex (the round
        /// the client is about to play; the index itself moves on at endturn).
        /// </summary>
        private static ApiResult StartTurn(ApiRequest r)
        {
            Match match;
            ApiResult error = FindCallerMatch(r, out match);
            if (error != null)
            {
                return error;
            }
            if (match.CurrentTurnIndex >= TurnsPerMatch)
            {
                return ApiResult.Error(403, "All rounds of this match are played.");
            }
            Tournament tournament = r.State.FindTournament(match.TournamentId);
            if (tournament != null && r.Now >= tournament.EndTime)
            {
                return ApiResult.Error(403, "Tournament is over.");
            }
            match.TurnStarted = true;
            match.UpdateTime = r.Now;
            return ApiResult.Ok(MatchObject(r.State, match));
        }

        /// <summary>
        /// POST /tbg/match/endturn {match_id, player_id, app_specific_data:{score, time_ms}}: stores
        /// round_&lt;CurrentTurnIndex&gt; and moves CurrentTurnIndex to the next round.
        /// </summary>
        private static ApiResult EndTurn(ApiRequest r)
        {
            Match match;
            ApiResult error = FindCallerMatch(r, out match);
            if (error != null)
            {
                return error;
            }
            JsonObject appData = r.BodyNode("app_specific_data") as JsonObject;
            int score;
            int timeMs;
            if (appData == null || !ApiRequest.TryInt(ApiRequest.NodeText(appData["score"]), out score)
                || !ApiRequest.TryInt(ApiRequest.NodeText(appData["time_ms"]), out timeMs))
            {
                return ApiResult.Error(400, "app_specific_data.score and app_specific_data.time_ms must be integers.");
            }
            if (match.CurrentTurnIndex >= TurnsPerMatch)
            {
                return ApiResult.Error(403, "All rounds of this match are played.");
            }
            if (!match.TurnStarted)
            {
                return ApiResult.Error(403, "No turn was started in this match.");
            }
            match.Rounds[match.CurrentTurnIndex] = new RoundStat { Score = score, TimeMs = timeMs };
            match.CurrentTurnIndex++;
            match.TurnStarted = false;
            match.UpdateTime = r.Now;
            return ApiResult.Ok(MatchObject(r.State, match));
        }

        private static ApiResult FindCallerMatch(ApiRequest r, out Match match)
        {
            match = null;
            int matchId;
            if (!ApiRequest.TryInt(r.Param("match_id"), out matchId))
            {
                return ApiResult.Error(400, "match_id must be a number.");
            }
            if (!r.State.Matches.TryGetValue(matchId, out match))
            {
                return ApiResult.Error(404, "Unknown match " + matchId + ".");
            }
            if (match.AccountId != r.Account.Id)
            {
                match = null;
                return ApiResult.Error(403, "This match belongs to another player.");
            }
            string playerText = r.Param("player_id");
            int playerId;
            if (playerText != null && (!ApiRequest.TryInt(playerText, out playerId) || playerId != match.PlayerId))
            {
                match = null;
                return ApiResult.Error(403, "player_id is not this match's player.");
            }
            return null;
        }
    }
}
