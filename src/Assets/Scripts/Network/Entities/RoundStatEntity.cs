using System;
using System.Collections;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
    /// <summary>
    /// Data container for round statistics.
    /// </summary>
    public class RoundStatEntity
    {
        /// <summary>
        /// Round number (0-indexed).
        /// </summary>
        public int RoundNumber;

        /// <summary>
        /// Round time in milliseconds.
        /// </summary>
        public int TimeMS;

        /// <summary>
        /// Round score.
        /// </summary>
        public int Score;

        /// <summary>
        /// Parses an instance of RoundStatEntity from the given hashtable.
        /// </summary>
        /// <returns>Round Stat Entity</returns>
        /// <param name="roundNumber">Round number</param>
        /// <param name="data">Data</param>
        public static RoundStatEntity CreateRoundStatEntity(int roundNumber,Hashtable data)
        {
            try
            {
                RoundStatEntity ret = new RoundStatEntity();

                ret.RoundNumber = roundNumber;
                // Both values arrive as strings and must be integers, e.g. "4200" ms.
                ret.TimeMS = Int32.Parse(ServiceManager.Instance.DecodeString(data, "time_ms"));
                ret.Score = Int32.Parse(ServiceManager.Instance.DecodeString(data, "score"));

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
