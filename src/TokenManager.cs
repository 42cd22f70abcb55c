/*
 * Tracks the player's token count and refills one token per set interval, counting time while the
 * app is paused or closed. The total is the server profile's tokens plus two per-account
 * PlayerPrefs counters: offline_tokens for changes not yet sent to the server, and
 * offline_refilled_tokens for refills earned locally. Update counts down a static timer and grants
 * refills. Pause and resume save and restore the timer's phase, and HandleTimeDifferenceForTokens
 * credits the time passed since the last refill stamp. ChangeOfflineTokensWithOfflineRefill folds
 * refills into offline_tokens, capped at the maximum, before AddTokens syncs them to the server;
 * token and profile widgets are looked up in the scene and refreshed after changes.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using UnityEngine;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.Common;
using Assets.Scripts.Tools;

/// <summary>
/// Tokens with time increasing (check for run while turned off etc)
///             changes token widget to match token amount
/// </summary>
public class TokenManager : MonoBehaviour
{
    public static TokenManager Instance { get { return _instance; } }
    private static TokenManager _instance = null;
    /// <summary>
    /// Keeps the first instance as the singleton; later instances leave Instance unchanged.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
            return;
        _instance = this;
    }

    /// <summary>
    /// Seconds before user gets extra token
    /// </summary>
    private static float _tokenRefillTimer;
    /// <summary>
    /// Refill interval in seconds. A value of 0 means it is not set yet, which stops refills and
    /// defers the time-difference check.
    /// </summary>
    private static int _tokenRefillMaxTimer;

    private TokenWidget tokenWidget;
    public static float TimeLeftToRefill
    {
        get
        {
            return _tokenRefillTimer;
        }
    }

    private TokenWidget Widget
    {
        get
        {
            // Searches the scene on every read, but adopts the found widget only when nothing is
            // cached or the cached one has been destroyed, which Unity's null check treats as
            // null.
            var sceneWidget = FindObjectOfType(typeof(TokenWidget));
            if (tokenWidget == null && sceneWidget != null)
            {
                tokenWidget = sceneWidget as TokenWidget;
            }
            return tokenWidget;
        }
        set
        {
            tokenWidget = value;
        }
    }

    private ProfileWidget profileWidget;
    private ProfileWidget ProfileWidget
    {
        get
        {
            // Found by the GameObject name "Profile Widget" and cached the same way as the token
            // widget.
            var profileWidgetGo = GameObject.Find("Profile Widget");
            if (profileWidget == null && profileWidgetGo != null)
            {
                profileWidget = profileWidgetGo.GetComponent("ProfileWidget") as ProfileWidget;
            }
            return profileWidget;
        }
        set
        {
            profileWidget = value;
        }
    }

    public void SetTimeToNextToken(float time)
    {
        _tokenRefillTimer = time;
    }

    public void SetMaxTimeToToken(int time)
    {
        _tokenRefillMaxTimer = time;
    }

    /// <summary>
    /// Seconds between two token refills
    /// </summary>
    public int GetTokensInterval
    {
        get { return _tokenRefillMaxTimer; }
    }

    public int GetMaxTokens
    {
        // Refills stop once the total reaches this server parameter, or 150 if the parameter is
        // absent.
        get { return ParametersManager.Instance.getInt("MoneyMaximumValueForIncrement", 150); }
    }

    public int GetTokens
    {
        get
        {
            // Example: 40 on the profile, 3 pending offline tokens and 2 local refills give 45.
            int currentTokens = GameGlobals.playerProfile.Tokens +
                                PlayerPrefs.GetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, 0) +
                                PlayerPrefs.GetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, 0);
            return currentTokens;
        }
    }
    /// <summary>
    /// It is intended to check status of paused application since OnApplicationPause method will first check Widget and then will save saveTime
    /// </summary>
    /// <param name="pauseStatus">Pause status.</param>
    public void OnApplicationPausePublic(bool pauseStatus)
    {
        OnApplicationPause(pauseStatus);
    }

    /// <summary>
    /// Lets a resume restore only a phase this instance saved, so nothing is loaded on a resume
    /// with no earlier pause.
    /// </summary>
    private bool wasPaused;
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            wasPaused = true;
            DateTime timeAppPaused = DateTime.Now;
            // Saves the start of the current interval rather than the pause moment. With a 600 s
            // interval and 200 s left, 400 s have passed, so the stored time is now minus 399 s.
            // It is saved in round-trip "o" format for the Parse on resume.
            timeAppPaused = timeAppPaused.AddSeconds(-(Instance.GetTokensInterval - (int)_tokenRefillTimer) + 1);
            ES.Save("SavedTokenTime", timeAppPaused.ToString("o"));
        }
        else if (wasPaused)
        {
            wasPaused = false;
            DateTime savedTime = DateTime.Parse(ES.Load<string>("SavedTokenTime"));
            var diff = (DateTime.Now - savedTime);
            float secondsPassed = (float)diff.TotalSeconds;
            int intervalsPassed = 0;
            if (Instance.GetTokensInterval != 0)
            {
                intervalsPassed = (int)secondsPassed / Instance.GetTokensInterval;
            }
            // Resume restores only the timer's phase and grants no tokens. At 1399 s after the
            // saved start with a 600 s interval, there are 2 whole intervals and a 199 s
            // remainder, so 401 s remain. With an interval of 0 the timer goes negative, and the
            // first Update after the interval is set refills at once.
            _tokenRefillTimer = Instance.GetTokensInterval - (secondsPassed - Instance.GetTokensInterval * intervalsPassed);
        }
    }

    //If _tokenRefillTimer = 0 -> AddToken
    void Update()
    {
        // Retry set up by HandleTimeDifferenceForTokens while the interval was still 0; it reruns
        // every 2 s until the interval is known.
        if (_handleTimeDifferenceTokensWithDelay)
        {
            _timerToHandleTokenDifference -= Time.deltaTime;
            if (_timerToHandleTokenDifference <= 0f)
            {
                HandleTimeDifferenceForTokens();
            }
        }

        _tokenRefillTimer -= Time.deltaTime;
        // An interval of 0 means it is not known yet: nothing is refilled until it is.
        if (_tokenRefillTimer <= 0 && GetTokensInterval != 0)
        {
            // Restarts a full interval rather than carrying over the overshoot.
            _tokenRefillTimer = GetTokensInterval;
            if (NetworkManager.Instance.IsOnline)
            {
                // Online without a token widget, the interval passes with no refill. Online with
                // one, the refill goes straight into offline_tokens and is synced. The
                // server-clock time saved after it is what the next
                // ChangeOfflineTokensWithOfflineRefill measures from.
                if (Widget != null)
                {
                    AddOfflineRefilledToken(true);
                    if (NetworkManager.Instance.CurrentlyRunningTournament != null)
                    {
                        PlayerPrefs.SetString("lastTimeOnOnlineRefillToken" + ProfileManager.Instance.GetAccountID,
                                              (NetworkManager.Instance.CurrentlyRunningTournament.ServerTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup)).ToString());
                    }
                }
            }
            else
            {
                // Offline, the refill is only counted in offline_refilled_tokens and folded in
                // later.
                if (GameGlobals.playerProfile != null)
                {
                    AddOfflineRefilledToken();
                }
            }
        }
    }

    /// <summary>
    /// Adds the tokens.
    /// </summary>
    /// <param name="tokens">Tokens.</param>
    /// <param name="callback">false - if failed to sync</param>
    public void AddTokens(int tokens, Action<bool> callback = null, Action animationCallback = null)
    {
        // tokens may be negative or zero; AddTokens(0) is used to sync and refresh without a
        // change.
        HandleAchievements(tokens);

        //adding tokens, can be minus, when game added/reduced tokens and doesnt send data to server
        int offlineTokens = PlayerPrefs.GetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, 0);
        offlineTokens += tokens;
        PlayerPrefs.SetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, offlineTokens);
        // Keeps the total from going below zero by taking the shortfall out of offline_tokens. A
        // profile of 5 and a change of -8 leave offline_tokens at -8 and a total of -3, so
        // offline_tokens becomes -5 and the total 0.
        if (GetTokens < 0)
        {
            offlineTokens -= GetTokens;
            PlayerPrefs.SetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, offlineTokens);
        }

        if (NetworkManager.Instance.IsReadyToSendRewardRequest)
        {
            // Sends pending experience and offline tokens, but not local refills. Only on success
            // are both counters zeroed and the returned profile applied; on failure they stay
            // pending for a later call.
            NetworkManager.Instance.AddRewardToProfile(
                PlayerPrefs.GetInt("offline_experience" + ProfileManager.Instance.GetAccountID, 0),
                PlayerPrefs.GetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, 0),
                (profileData) =>// success
                {
                    PlayerPrefs.SetInt("offline_experience" + ProfileManager.Instance.GetAccountID, 0);
                    PlayerPrefs.SetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, 0);

                    HandleProfileData(profileData);

                    if (callback != null)
                    {
                        callback(true);
                    }
                },
                () => //! success - server lost data
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                }
            );
        }
        else
        {
            // When no request is sent, the token count is refreshed here only if no animation will
            // show it below.
            UpdateWidgets(animationCallback == null);
        }
        HandleStats(GetTokens);


        if (Widget != null)
        {
            if (animationCallback == null)
            {
                Widget.UpdateCountToken(GetTokens);
            }
            else
            {
                Widget.UpdateCountTokenAnimated(GetTokens, tokens, animationCallback);
            }
        }
        // With no widget to animate, the animation callback runs at once so the caller is not left
        // waiting.
        if (Widget == null && animationCallback != null)
        {
            animationCallback();
        }
    }

    /// <summary>
    /// Logs each threshold event to Flurry once, tracked by a flag saved with ES. The 2000 flag is
    /// removed when the total falls below 2000, so that event can fire again on the next rise.
    /// </summary>
    private void HandleStats(int totalTokens)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string> { { "Player_Lvl", (ProfileManager.Instance.GetRank).ToString() } };
        if (totalTokens > 300)
        {
            if (!ES.Exists("FLURRY_ONETIME_CASH300"))
            {
                ES.Save("FLURRY_ONETIME_CASH300", true);
                Flurry.LogEvent("Tokens_Owned_300", parameters);
            }
        }
        if (totalTokens > 500)
        {
            if (!ES.Exists("FLURRY_ONETIME_CASH500"))
            {
                ES.Save("FLURRY_ONETIME_CASH500", true);
                Flurry.LogEvent("Tokens_Owned_500", parameters);
            }
        }

        if (totalTokens > 1000)
        {
            if (!ES.Exists("FLURRY_ONETIME_CASH1000"))
            {
                ES.Save("FLURRY_ONETIME_CASH1000", true);
                Flurry.LogEvent("Tokens_Owned_1000", parameters);
            }
        }

        if (totalTokens > 2000)
        {
            if (!ES.Exists("FLURRY_CASH2000"))
            {
                ES.Save("FLURRY_CASH2000", true);
                Flurry.LogEvent("Tokens_Owned_over2000", parameters);
            }
        }

        if (totalTokens < 2000)
        {
            if (ES.Exists("FLURRY_CASH2000"))
            {
                ES.Delete("FLURRY_CASH2000");
            }
        }
    }

    private int totalGained;
    /// <summary>
    /// totalGained is an in-memory sum of every change, negatives included, so ACHI_09 receives
    /// amounts only after the sum reaches 300 in this instance's lifetime; the other three receive
    /// only positive amounts.
    /// </summary>
    private void HandleAchievements(int amount)
    {
        totalGained += amount;
        if (totalGained >= 300)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_09", amount);
        }

        if (amount <= 0)
        {
            return;
        }
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_06", amount);
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_07", amount);
        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_08", amount);
    }

    /// <summary>
    /// Always stamps the local refill time, even at the cap, but adds a refill only while the total
    /// is below GetMaxTokens.
    /// </summary>
    private void AddOfflineRefilledToken(bool updateOfflineRefillToOfflineTokens = false)
    {
        PlayerPrefs.SetString("lastTimeOfOfflineRefillToken" + ProfileManager.Instance.GetAccountID, DateTime.Now.ToString()); //Update file with right data

        int currentRefill = PlayerPrefs.GetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, 0);
        if (GetTokens < GetMaxTokens)
        {
            currentRefill++;
            PlayerPrefs.SetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, currentRefill);

            if (updateOfflineRefillToOfflineTokens)
            {
                ChangeOfflineTokensWithOfflineRefill();
            }
            UpdateWidgets(true);
        }
    }

    private void ChangeOfflineTokensWithOfflineRefill()
    {
        Utils.Log("Change offline refill tokens to offline tokens");
        // baseTokens is the profile's own count, recovered from the total.
        int
            currentTokens = PlayerPrefs.GetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, 0),
            currentRefill = PlayerPrefs.GetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, 0),
            baseTokens = GetTokens - currentTokens - currentRefill;

        if (NetworkManager.Instance.CurrentlyRunningTournament != null)
        {
            DateTime lastTimeOnOnlineRefillTokenTime =
                DateTime.Parse(PlayerPrefs.GetString("lastTimeOnOnlineRefillToken" + ProfileManager.Instance.GetAccountID,
                               NetworkManager.Instance.CurrentlyRunningTournament.ServerTime.ToString()));
            var diff = (NetworkManager.Instance.CurrentlyRunningTournament.ServerTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup) - lastTimeOnOnlineRefillTokenTime);
            float secondsPassed = (float)diff.TotalSeconds;
            // During a tournament, refills are capped by the intervals passed on the server clock
            // since the last online refill, with 10% slack: 1150 s at a 600 s interval gives (1150
            // + 60) / 600 = 2. If no time is stored, the default is the server time itself, so the
            // span is the time since startup.
            int _maxTokensThatCanRefill = (int)((secondsPassed + 0.1f * Instance.GetTokensInterval) / Instance.GetTokensInterval);
            Utils.LogWarning("_currentRefill = " + currentRefill);
            Utils.LogWarning("_maxTokensThatCanRefill = " + _maxTokensThatCanRefill);
            if (currentRefill > _maxTokensThatCanRefill)
            {
                currentRefill = _maxTokensThatCanRefill;
            }
        }
        // Refills are added only while base plus offline tokens is below the maximum, and the
        // result is clamped to it. With a maximum of 150, base 140, offline 5 and 8 refills,
        // offline becomes 13, which is 3 over, so it is set to 10. At or above the maximum, the
        // refills are dropped.
        if (baseTokens + currentTokens < GetMaxTokens)
        {
            currentTokens += currentRefill;
            if (baseTokens + currentTokens > GetMaxTokens)
            {
                currentTokens = GetMaxTokens - baseTokens;
            }
        }

        PlayerPrefs.SetInt("offline_tokens" + ProfileManager.Instance.GetAccountID, currentTokens);
        // Refills are cleared whether they were added or dropped; AddTokens(0) then syncs and
        // refreshes.
        PlayerPrefs.SetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, 0);
        AddTokens(0);
    }
    /// <summary>
    /// Handles TimeDifferenceForTokens later, when the token interval is not known yet.
    /// </summary>
    private bool _handleTimeDifferenceTokensWithDelay;
    /// <summary>
    /// Seconds left before the delayed handling is retried
    /// </summary>
    private float _timerToHandleTokenDifference;
    /// <summary>
    /// Credits whole intervals passed on the local clock since the last refill stamp. The stamp is
    /// reset to now afterwards, so a partial interval is not carried over. With no stamp the
    /// default is now, which gives no new tokens.
    /// </summary>
    public void HandleTimeDifferenceForTokens()
    {
        if (Instance.GetTokensInterval == 0)
        {
            _handleTimeDifferenceTokensWithDelay = true;
            _timerToHandleTokenDifference = 2f;
            return;
        }
        _handleTimeDifferenceTokensWithDelay = false;
        _timerToHandleTokenDifference = 0f;
        Utils.Log("Checking time difference for offline tokens");

        bool currentTokensIsBelowMaxTokens =
            GetTokens <= GetMaxTokens;
        DateTime lastTimeRefillTokenTime =
            DateTime.Parse(PlayerPrefs.GetString("lastTimeOfOfflineRefillToken" + ProfileManager.Instance.GetAccountID, DateTime.Now.ToString()));
        var diff = (DateTime.Now - lastTimeRefillTokenTime);
        float secondsPassed = (float)diff.TotalSeconds;
        int currentRefill = PlayerPrefs.GetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, 0);
        int tokens = currentRefill + (int)(secondsPassed / Instance.GetTokensInterval);
        // Example with a maximum of 150, an interval of 600, 2 refills pending and 3700 s passed:
        // tokens = 2 + 6 = 8. With a profile of 100, 100 + 8 stays within 150 and all 8 are kept;
        // with a profile of 145 the sum is 153, so 3 are removed, leaving 5.
        if (tokens >= GetMaxTokens)
        {
            tokens = GetMaxTokens;
        }
        // When the count without refills is already at the cap, only the existing refills are kept
        // and none are added.
        if (GetTokens - currentRefill >= GetMaxTokens)
        {
            tokens = currentRefill;
        }
        if (currentTokensIsBelowMaxTokens
            && GetTokens - currentRefill + tokens > GetMaxTokens)
        {
            tokens -= (GetTokens - currentRefill + tokens - GetMaxTokens);
        }
        if (tokens < 0)
        {
            tokens = 0;
        }
        PlayerPrefs.SetInt("offline_refilled_tokens" + ProfileManager.Instance.GetAccountID, tokens);
        PlayerPrefs.SetString("lastTimeOfOfflineRefillToken" + ProfileManager.Instance.GetAccountID, DateTime.Now.ToString()); //Update file with right data
        // Offline, the count stays in offline_refilled_tokens until a later online conversion.
        if (NetworkManager.Instance.IsOnline)
        {
            ChangeOfflineTokensWithOfflineRefill();
        }
        UpdateWidgets(true);
    }

    #region Profile data
    /// <summary>
    /// When new profile data is downloaded
    /// </summary>
    /// <param name="profileData">Profile information</param>
    public void HandleProfileData(ProfileDataEntity profileData)
    {
        // Refreshes experience and name but not the token count, unlike the PlayerProfile
        // overload.
        ProfileManager.Instance.ReloadProfileConfigFile(profileData);
        if (ProfileWidget != null)
        {
            ProfileWidget.SetExpFromProfile();
        }
        if (ProfileWidget != null)
        {
            ProfileWidget.PlayerName.text = profileData.Name;
            // The name label's LimitedText is reapplied after the text changes.
            ProfileWidget.PlayerName.GetComponent<LimitedText>().Cut();
        }
    }

    /// <summary>
    /// When new profile data is downloaded
    /// </summary>
    /// <param name="profileData">Profile information</param>
    public void HandleProfileData(PlayerProfile profileData)
    {
        if (Widget != null)
        {
            Widget.UpdateCountTokenSafe(Instance.GetTokens);
        }
        if (ProfileWidget != null)
        {
            ProfileWidget.SetExpFromProfile();
        }
        if (ProfileWidget != null)
        {
            ProfileWidget.PlayerName.text = profileData.PlayerInfo.Name;
            ProfileWidget.PlayerName.GetComponent<LimitedText>().Cut();
        }
    }

    /// <summary>
    /// Experience is always refreshed; the token count only when requested.
    /// </summary>
    public void UpdateWidgets(bool updateTokens = false)
    {
        if (updateTokens && Widget != null)
        {
            Widget.UpdateCountTokenSafe(Instance.GetTokens);
        }
        if (ProfileWidget != null)
        {
            ProfileWidget.SetExpFromProfile();
        }
    }

    /// <summary>
    /// Unlike UpdateWidgets, this uses the widget's plain count update rather than the Safe
    /// variant.
    /// </summary>
    public void UpdateTokensWidget()
    {
        if (Widget != null)
        {
            Widget.UpdateCountToken(Instance.GetTokens);
        }
    }

    public void UpdateProfilePictureWidget()
    {
        if (ProfileWidget != null)
        {
            ProfileWidget.ReloadAvatar();
        }
    }
    #endregion
}
