/*
 * Holds a player's display data and their account profile, and builds profiles from either a
 * parsed JSON dictionary or a network profile entity. PlayerInfo sorts players by points with the
 * highest first, and hands avatar loading to GameGlobals. PlayerProfile wraps one PlayerInfo with
 * tokens, experience and an account ID. It derives rank progress from ProfileManager's current
 * rank on every read, at a flat 1000 experience per rank.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Network.Entities;

namespace Assets.Scripts.GamePlay.Avatars
{
    public class PlayerInfo : System.IComparable<PlayerInfo>
    {
        public string textureName;
        private Texture _avatarTexture;

        public string Name { get; set; }
        public int Points { get; set; }
        public int ColorAvatar;

        /// <summary>
        /// Orders by descending points so that a sorted list puts the leader first, and equal
        /// points compare as 0; a null argument throws when its Points is read.
        /// </summary>
        public int CompareTo(PlayerInfo b)
        {
            if (this.Points > b.Points)
                return -1;
            if (this.Points < b.Points)
                return 1;
            else
                return 0;
        }

        public void LoadAvatar(MonoBehaviour owner , System.Action<Texture> callback, string name)
        {
            GameGlobals.LoadAvatar(owner, callback, name);
        }
    }

    public class PlayerProfile
    {
        public PlayerInfo PlayerInfo { get; private set; }
        public int Exp { get; private set; }
      
        public int Rank
        {
            get
            {
                return ProfileManager.Instance.GetRank;
            }
        }
        
        public int Tokens { get; private set; }
        public string AccountID { get; private set; }

        public void RewardTokens(int amount)
        {
            this.Tokens += amount;
        }

        /// <summary>
        /// Spends one token only when at least one is left; otherwise it returns false and leaves
        /// the count unchanged.
        /// </summary>
        public bool ConsumeToken()
        {
            if (Tokens <= 0)
                return false;

            Tokens--;
            return true;
        }
        
        private static int ExpNeededForRank(int rank)
        {
            return 1000 * rank;
        }

        /// <summary>
        /// With Rank 3 and Exp 3500 this gives 3500 - 3000 = 500, and ExpLeftForNextRank gives 4000
        /// - 3500 = 500.
        /// </summary>
        public int ExpOverPreviousRank()
        {
            return Exp - ExpNeededForRank(Rank);
        }

        public int ExpLeftForNextRank()
        {
            return ExpNeededForRank(Rank + 1) - Exp;
        }
        
        public static PlayerProfile MakePlayerProfile(System.Collections.IDictionary json)
        {
            PlayerProfile result = new PlayerProfile();
            result.PlayerInfo = new PlayerInfo();
            result.PlayerInfo.textureName = json["picture"] as string;
            result.PlayerInfo.Name = json["name"] as string;
            // A missing or non-string value becomes null through the as cast, and Convert.ToInt32
            // turns a null string into 0.
            result.PlayerInfo.Points = Convert.ToInt32(json["points"] as string);

            result.Tokens = Convert.ToInt32(json["token"] as string);            
            // Experience is not read from the JSON: it is set one point past the threshold of the
            // rank ProfileManager reports, and AccountID stays null on this path.
            result.Exp = ExpNeededForRank(result.Rank) + 1;

            return result;
        }

        public static PlayerProfile MakePlayerProfile(ProfileDataEntity _profile)
        {
            PlayerProfile result = new PlayerProfile();
            result.PlayerInfo = new PlayerInfo();
            result.PlayerInfo.textureName = _profile.Picture;
            result.PlayerInfo.Name = _profile.Name;
            result.PlayerInfo.Points = _profile.Points;            
            result.Tokens = _profile.Tokens;
            result.Exp = _profile.Experience;
            result.AccountID = _profile.AccountID;

            return result;
        }
    }
}
