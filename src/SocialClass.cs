/*
 * Implements Unity's ISocialPlatform over the game's NetworkManager, leaving most members empty.
 * Authentication reports NetworkManager's connection state, and achievement lists come from
 * NetworkManager. ReportProgress unlocks at 100 and queues the key as unviewed.
 * CopyBelviniaAchievementsToGameCenter pushes each achievement's stored progress from
 * AchievementsProgressManager to Unity's Social platform, counting callbacks to know when it is
 * done. Instance creates one shared object on first use, though the public constructor lets more
 * be made.
 */
using System;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.IngameManagement;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class SocialClass : ISocialPlatform
{
    /// <summary>
    /// AddUnviewedAchievement does not check for duplicates, so a key reported as unlocked twice
    /// appears twice until MarkAchievementsViewed clears the list.
    /// </summary>
    public List<string> unviewedAchieves = new List<string>();

    private static int _numberOfUpdatedAchievements;
    private static int _numberOfAchievementsToUpdate;
    private static SocialClass _instance = null;

    public SocialClass(){

    }

    public static SocialClass Instance{
        get {
            if(_instance == null){
                _instance = new SocialClass();
            }
            return _instance;
        }
    }

    public bool HasUnviewedAchievements{
        get { return unviewedAchieves.Count > 0; }
    }

    public void MarkAchievementsViewed(){
        unviewedAchieves.Clear();
    }

    public void AddUnviewedAchievement(string key){
        unviewedAchieves.Add(key);
    }

    /// <summary>
    /// With an empty array nothing is reported and finishedCallback runs at once. The counters are
    /// static and reset on each call, so overlapping calls share one count.
    /// </summary>
    public void CopyBelviniaAchievementsToGameCenter(IAchievement[] achievements , Action finishedCallback)
    {
        _numberOfUpdatedAchievements = 0;
        _numberOfAchievementsToUpdate =  achievements.Length;
        if (_numberOfAchievementsToUpdate == 0)
        {
            finishedCallback.Invoke();
        }
        for(int i= 0 ; i < achievements.Length ; i++)
        {
            ReportProgressGameCenter(
                achievements[i].id,
                AchievementsProgressManager.Instance.GetProgress(achievements[i].id) ,
                (bool result) => {
                    _numberOfUpdatedAchievements++;
                    // Example: with three achievements, finishedCallback fires on the third
                    // completed report. With none, it already fired above and this loop does not
                    // run.
                    if( _numberOfUpdatedAchievements >= _numberOfAchievementsToUpdate)
                    {
                        finishedCallback.Invoke();
                    }
                });
        }
    }

    #region implemented abstract members of ISocialPlatform

    public void Authenticate (ILocalUser user, Action<bool> callback)
    {
        if (callback != null) {
            // The user argument is ignored; only the connection state is passed on.
            callback (NetworkManager.Instance.IsConnectedToPlaylive);
        }
    }

    public void LoadAchievementDescriptions (Action<IAchievementDescription[]> callback)
    {
        NetworkManager.Instance.GetAchievementsDescriptions (callback);
    }

    public void LoadAchievements (Action<IAchievement[]> callback)
    {
        NetworkManager.Instance.GetAchievements (callback);
    }

    public void ReportProgress (string achievementID, double progress, Action<bool> callback)
    {
        // A null callback becomes a no-op, so UnlockAchievement always receives a delegate.
        if (callback == null) {
            callback = delegate(bool result) {
            };
        }

        // Progress below 100 sends nothing; only a full report logs the event and requests the
        // unlock.
        if (progress >= 100) {
            Flurry.LogEvent ("Unlock_Achi_" + achievementID);
            NetworkManager.Instance.UnlockAchievement (achievementID, callback);
        }
		
        if (progress >= 100) {
            // The key is queued and passed to RoundsManager right after the unlock request,
            // without waiting for its result.
            AddUnviewedAchievement (achievementID);
            RoundsManager.Instance.ReportAchievement(achievementID);
        }
    }

    private void ReportProgressGameCenter (string achievementID, double progress, Action<bool> callback)
    {
        // When isClientProvi is false the callback is never called, so
        // CopyBelviniaAchievementsToGameCenter does not finish.
        if (GameGlobals.isClientProvi) {
            Social.ReportProgress (achievementID, progress, callback);
        }
    }

    public void ShowAchievementsUI ()
    {
    }

    /// <summary>
    /// CreateAchievement, CreateLeaderboard and localUser return null, and callbacks passed to
    /// LoadFriends, LoadScores, LoadUsers and ReportScore are never called.
    /// </summary>
    public IAchievement CreateAchievement ()
    {
        return null;
    }

    public ILeaderboard CreateLeaderboard ()
    {
        return null;
    }

    public bool GetLoading (ILeaderboard board)
    {
        return false;
    }

    public void LoadFriends (ILocalUser user, Action<bool> callback)
    {
    }

    public void LoadScores (ILeaderboard board, Action<bool> callback)
    {
    }

    public void LoadScores (string leaderboardID, Action<IScore[]> callback)
    {
    }

    public void LoadUsers (string[] userIDs, Action<IUserProfile[]> callback)
    {
    }

    public void ReportScore (long score, string board, Action<bool> callback)
    {
    }


    public void ShowLeaderboardUI ()
    {
    }

    public ILocalUser localUser {
        get {
            return null;
        }
    }

    #endregion

}
