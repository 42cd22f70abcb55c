/*
 * Reads a match's progress from a hashtable: the current turn index, the current player, the match
 * ID, and round statistics. The statistics come from GameSpecificData's "round_stats" table under
 * the keys round_0 to round_3. Missing round keys are skipped, so the list holds at most four
 * entries and may have gaps in round numbers. Any failure returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
    public class TournamentProgressEntity
    {
        public string LeaderboardID;

        public int PlayerID;

        public int MatchID;

        public int CurrentRound;

        public List<RoundStatEntity> ListOfRounds;

        /// <summary>
        /// Creates an instance of TournamentProgressEntity from its hashtable representation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static TournamentProgressEntity CreateTournamentProgressEntity(Hashtable data)
        {
            try
            {
                TournamentProgressEntity ret = new TournamentProgressEntity();

                ret.CurrentRound = ServiceManager.Instance.DecodeInteger(data, "CurrentTurnIndex");
                ret.PlayerID = ServiceManager.Instance.DecodeInteger(data, "CurrentPlayerID");
                ret.MatchID = ServiceManager.Instance.DecodeInteger(data, "ID");

                ret.ListOfRounds = new List<RoundStatEntity>();

                // GameSpecificData is used here as an already-decoded table. If it is present but
                // is not a Hashtable, gsd is null and ContainsKey throws.
                if(data["GameSpecificData"] != null)
                {
                    Hashtable gsd = data["GameSpecificData"] as Hashtable;
                    if(gsd.ContainsKey("round_stats"))
                    {
                        Hashtable rs = gsd["round_stats"] as Hashtable;
                        for(int i = 0; i < 4; ++i)
                        {
                            string rn = "round_" + i.ToString();
                            if(rs.ContainsKey(rn))
                            {
                                // CreateRoundStatEntity returns null when a round fails to parse,
                                // and that null is still added. Readers of ListOfRounds can
                                // therefore meet null entries.
                                RoundStatEntity res = RoundStatEntity.CreateRoundStatEntity(i, rs[rn] as Hashtable);
                                ret.ListOfRounds.Add(res);
                            }
                        }
                    }
                }

                return ret;
            }
            catch (Exception e)
            {
                Utils.Log(e.Message);
                return null;
            }
        }
    }
}
