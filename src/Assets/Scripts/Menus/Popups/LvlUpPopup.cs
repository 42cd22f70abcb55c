/*
 * Builds the level-up popup. Init grants the level's token reward and lists every quick-play and
 * TV unlock with its required rank. It sorts that list by rank and shows either the item unlocked
 * at this level or the next one still locked. Entries are encoded as underscore-joined enum names
 * and parsed back to query PlayerUnlockContentManager. Update enables the share button only while
 * the ping service is reachable. Yes logs in if needed, posts the level-up and grants a share
 * reward, and OnHide resets both screens for the next showing.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Tools;
using UnityEngine;

namespace Assets.Scripts.Menus.Popups
{
    public class LvlUpPopup : BasePopup
    {
        public UILabel title;
        public UILabel tokenCountTop;

        public GameObject UnlockScreen;
        public GameObject ToUnlockScreen;

        /// <summary>
        /// Share button that Update toggles every frame. A successful post in Yes hides it.
        /// </summary>
        public GameObject FacebookFB;
        /// <summary>
        /// Stored by Init so the share post in Yes can include the level number.
        /// </summary>
        private int levelReached;
        private int tokensReward;

        void Update()
        {
            // Checked every frame, so the button follows connectivity live. When reachable it is
            // clickable and its first child's sprite is white. Otherwise it is disabled and the
            // sprite turns grey.
            if (ServiceManager.Instance.IsPingReachable == true)
            {
                FacebookFB.GetComponent<UIButtonMessage>().enabled = true;
                FacebookFB.transform.GetChild(0).GetComponent<UISprite>().color = Color.white;

            }
            else
            {
                FacebookFB.GetComponent<UIButtonMessage>().enabled = false;
                FacebookFB.transform.GetChild(0).GetComponent<UISprite>().color = Color.gray;
            }


        }

        public void Init(int levelReached)
        {
            this.levelReached = levelReached;

            // Set by either the unlocked or the still-locked branch. It stays false when every
            // entry is either already unlocked or needs a lower rank than levelReached, and that
            // case shows the empty next-unlock screen.
            bool AnythingUnlocked = false;

            // The reward for this level is read here and then added to the profile further down,
            // before any unlock checks. So every call to Init grants it again.
            tokensReward = ParametersManager.Instance.getRewardTokensOnLevel(levelReached);

            title.text = Helpers.LocalizePattern("IDS_TXT_POPUP_LEVEL_UP_TITLE", levelReached);

            //------------------------------------
            string onGameMode = string.Empty;
            string onGameDifficulty = string.Empty;

            //Determine what you have unlocked and what if any is still locked
            //Decalre a dummy string to contain what it is you just unlocked
            string unlocked = string.Empty;
            //Declare a dummy string to contain what it is that has yet to unlock
            string locked = string.Empty;

            //Create a list we can put our custom KeyValuePair items in since C# doesn't allow us to use I comparable on the standard KeyValuePair
            List<UnlockKeyValue> dicts = new List<UnlockKeyValue>();


            //Add token to your profile
            TokenManager.Instance.AddTokens(tokensReward);


            //Loop trough al gameplay types
            foreach (GameplayType type in Enum.GetValues(typeof(GameplayType)))
            {

                // The type loop stops at SemiFinale, so only gameplay types declared before it in
                // the enum are listed. Scud ends the difficulty loop the same way.
                if (type == GameplayType.SemiFinale) break;
                //Loop trough all game types
                foreach (Difficulty difficulty in Enum.GetValues(typeof(Difficulty)))
                {

                    // Keys look like Quick_Picture_Normal and are built from enum names. The split
                    // further down relies on none of these names containing an underscore.
                    if (difficulty == Difficulty.Scud) break;
                    //Fill a dict with the rank required for unlocking, and the string literal for the corresponding State; pray there won't be conflicts
                    dicts.Add(new UnlockKeyValue(GameplayMode.Quick + "_" + type + "_" + difficulty, PlayerUnlockContentManager.Instance.getRequiredRank(GameplayMode.Quick, difficulty, type)));

                }

            }
            //Scud code
            foreach (Difficulty difficulty in Enum.GetValues(typeof(Difficulty)))
            {
                // TV entries use Classic for the rank lookup and a two-part key such as TV_Hard.
                if (difficulty == Difficulty.Scud) break;
                //Fill a dict with the rank required for unlocking, and the string literal for the corresponding State; pray there won't be conflicts
                dicts.Add(new UnlockKeyValue(GameplayMode.TV + "_" + difficulty, PlayerUnlockContentManager.Instance.getRequiredRank(GameplayMode.TV, difficulty, GameplayType.Classic)));

            }
            //Sort the dict with our custom IComparable function
            dicts.Sort();

            //OUTPUT TO LOGS
            for (int i = 0; i < dicts.Count; i++)
            {

                Debug.Log("THING TO UNLOCK: " + dicts[i].Key + " - " + dicts[i].Value);
            }

            // Walks entries from the lowest required rank up. It stops at the first entry that is
            // not yet unlocked and whose rank is at least levelReached. Still-locked entries below
            // the level are passed over. List.Sort is unstable, so the order among equal ranks is
            // not fixed.
            for (int i = 0; i < dicts.Count; i++)
            {
                // Parses the key back into enums. For example, Quick_Intruder_Hard gives Quick,
                // Intruder, Hard, and TV_Normal gives TV, Classic, Normal. Any part that is not
                // matched keeps its default of Quick, Classic or Easy.
                string[] value = dicts[i].Key.Split('_');
                GameplayMode mode = GameplayMode.Quick;
                GameplayType game = GameplayType.Classic;
                Difficulty diff = Difficulty.Easy;


                if (value[0] == GameplayMode.TV.ToString()) mode = GameplayMode.TV;
                if (mode == GameplayMode.Quick)
                {
                    if (value[1] == GameplayType.Picture.ToString()) game = GameplayType.Picture;
                    if (value[1] == GameplayType.Intruder.ToString()) game = GameplayType.Intruder;
                    if (value[1] == GameplayType.Empty.ToString()) game = GameplayType.Empty;
                    if (value[2] == Difficulty.Normal.ToString()) diff = Difficulty.Normal;
                    if (value[2] == Difficulty.Hard.ToString()) diff = Difficulty.Hard;
                }
                else
                {
                    if (value[1] == Difficulty.Normal.ToString()) diff = Difficulty.Normal;
                    if (value[1] == Difficulty.Hard.ToString()) diff = Difficulty.Hard;
                }

                // Content the player already has is skipped, so the popup never reports it as new
                // or as a goal.
                if (PlayerUnlockContentManager.Instance.isUnlocked(mode, game, diff)) continue;

                // An entry whose rank equals the new level is the one just unlocked. It counts
                // towards the achievement and fills UnlockScreen.
                if (levelReached == dicts[i].Value)
                {
                    AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_11", 1);
                    AnythingUnlocked = true;
                    //Unlocked
                    //----
                    //Quickplay state
                    if (value[0] == GameplayMode.Quick.ToString())
                    {

                        if (value[1] == GameplayType.Classic.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_CLASSIC";
                        if (value[1] == GameplayType.Picture.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_PICTURE";
                        if (value[1] == GameplayType.Intruder.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_INTRUDER";
                        if (value[1] == GameplayType.Empty.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_EMPTY";


                        //Firstly, check if we have the first item
                        if (value[2] == Difficulty.Easy.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_EASY";

                        //Then check if we have the second item
                        if (value[2] == Difficulty.Normal.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_NORMAL";

                        //Then check if we have the third item
                        if (value[2] == Difficulty.Hard.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_HARD";
                    }
                    else if (value[0] == GameplayMode.TV.ToString())
                    {
                        onGameMode = "IDS_TXT_RESULTS_TV_TITLE";
                        if (value[1] == Difficulty.Easy.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_EASY";
                        if (value[1] == Difficulty.Normal.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_NORMAL";
                        if (value[1] == Difficulty.Hard.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_HARD";

                    }

                    // The localized description is split on a real newline or on the literal
                    // backslash sequences. The first two parts fill the description label and the
                    // item label, so the pattern must yield at least two parts or the array index
                    // throws.
                    var StringHolderUnlocked = Helpers.LocalizePattern("IDS_TXT_POPUP_LEVEL_UP_DESC2", Helpers.LocalizePattern(onGameMode), Helpers.LocalizePattern(onGameDifficulty)).Split(new string[] { "\\r\\n", "\\n", "\n" }, StringSplitOptions.None);
                    UnlockScreen.transform.FindChild("UnlockContent").FindChild("Unlockstuff_desc").GetComponent<UILabel>().text = StringHolderUnlocked[0];
                    UnlockScreen.transform.FindChild("UnlockContent").FindChild("Unlockstuff").GetComponent<UILabel>().text = StringHolderUnlocked[1];
                    UnlockScreen.SetActive(true);
                    // Stops after the first unlock, so only one item is announced even when
                    // several entries share this rank.
                    break;
                }

                // The first still-locked entry with a higher rank becomes the next goal, and its
                // rank goes into the text. For example, level 4 with the next entry at rank 6
                // shows 6.
                if (levelReached < dicts[i].Value)
                {
                    //Still locked
                    AnythingUnlocked = true;
                    locked = dicts[i].Value.ToString();

                    if (value[0] == GameplayMode.Quick.ToString())
                    {

                        if (value[1] == GameplayType.Classic.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_CLASSIC";
                        if (value[1] == GameplayType.Picture.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_PICTURE";
                        if (value[1] == GameplayType.Intruder.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_INTRUDER";
                        if (value[1] == GameplayType.Empty.ToString()) onGameMode = "IDS_TXT_GAMPELAY_TYPE_EMPTY";


                        //Firstly, check if we have the first item
                        if (value[2] == Difficulty.Easy.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_EASY";

                        //Then check if we have the medium item
                        if (value[2] == Difficulty.Normal.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_NORMAL";

                        //Then check if we have the hard item
                        if (value[2] == Difficulty.Hard.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_HARD";
                    }
                    else if (value[0] == GameplayMode.TV.ToString())
                    {
                        onGameMode = "IDS_TXT_RESULTS_TV_TITLE";
                        if (value[1] == Difficulty.Easy.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_EASY";
                        if (value[1] == Difficulty.Normal.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_NORMAL";
                        if (value[1] == Difficulty.Hard.ToString()) onGameDifficulty = "IDS_TXT_DIFFICULTY_HARD";

                    }
                    // Fills the next-unlock text with the localized mode, the difficulty and the
                    // required rank.
                    ToUnlockScreen.transform.FindChild("UnlockContent").FindChild("Unlockstuff").GetComponent<UILabel>().text = Helpers.LocalizePattern("IDS_TXT_POPUP_LEVEL_UP_DESC3", Helpers.LocalizePattern(onGameMode), Helpers.LocalizePattern(onGameDifficulty), locked);
                    ToUnlockScreen.SetActive(true);
                    break;
                }

            }

            //no unlocks
            if (!AnythingUnlocked)
            {
                // With nothing to report, the content block is hidden and the next-unlock screen
                // is shown without it.
                ToUnlockScreen.transform.FindChild("UnlockContent").gameObject.SetActive(false);
                ToUnlockScreen.SetActive(true);
            }

            // The top counter shows the reward just granted, not the new token balance.
            tokenCountTop.text = tokensReward.ToString();


        }

        /// <summary>
        /// Both screens are reset on hide so a later Init starts from neither one active, and the
        /// share button a post hid is shown again for the next level.
        /// </summary>
        protected override void OnHide()
        {
            UnlockScreen.SetActive(false);
            ToUnlockScreen.SetActive(false);
            transform.FindChild("ButtonFB").gameObject.SetActive(true);
        }

        public override void Yes()
        {

            // Checks login first. A logged-in player posts straight away. Otherwise Login runs,
            // and the post happens only if it succeeds. After that, both paths do the same work.
            SocialFramework.Instance.IsLoginToFacebook(
                (bool isSuccessIsLogin) =>
                {
                    // Read once, with 5 as the second argument, before either branch, so both post
                    // paths grant the same amount.
                    int tokensForSharing = ParametersManager.Instance.getInt("reward_FBShare", 5);
                    if (isSuccessIsLogin)
                    {


                        // The loading popup covers the post and is hidden in the callback whatever
                        // the result.
                        PopupManager.Instance.ShowPopup<LoadingPopup>();

                        SocialFramework.Instance.Post(Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_LEVELUP_TITLE"), Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_LEVELUP_DESC", levelReached),
                            (bool isSuccessPost) =>
                            {
                                PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
                                // Only a successful post logs the event, hides the share button
                                // and grants the tokens. OnHide shows the button again later.
                                if (isSuccessPost)
                                {
                                    string eventName = "FB_Share_LVLup";
                                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                                    parameters.Add("Player_Lvl", Assets.Scripts.GamePlay.Globals.ProfileManager.Instance.GetRank.ToString());
                                    Flurry.LogEvent(eventName, parameters);

                                    Debug.Log("Get tokens for Share level up !");
                                    transform.FindChild("ButtonFB").gameObject.SetActive(false);
                                    TokenManager.Instance.AddTokens(tokensForSharing);
                                }
                            }
                        );
                    }

                    else
                    {
                        // If Login fails, nothing further happens and no loading popup is shown.
                        SocialFramework.Instance.Login((bool isSuccessLogin) =>
                        {
                            if (isSuccessLogin)
                            {
                                PopupManager.Instance.ShowPopup<LoadingPopup>();

                                SocialFramework.Instance.Post(Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_LEVELUP_TITLE"), Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_LEVELUP_DESC", levelReached),
                                    (bool isSuccessPost) =>
                                    {
                                        PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
                                        if (isSuccessPost)
                                        {
                                            string eventName = "FB_Share_LVLup";
                                            Dictionary<string, string> parameters = new Dictionary<string, string>();
                                            parameters.Add("Player_Lvl", Assets.Scripts.GamePlay.Globals.ProfileManager.Instance.GetRank.ToString());
                                            Flurry.LogEvent(eventName, parameters);

                                            Debug.Log("Get tokens for Share level up !");
                                            transform.FindChild("ButtonFB").gameObject.SetActive(false);
                                            TokenManager.Instance.AddTokens(tokensForSharing);
                                        }
                                    });
                            }
                        });
                    }
                });

        }


        /// <summary>
        /// Pairs an unlock key with its required rank. CompareTo orders by rank alone, and that is
        /// the order Sort uses in Init.
        /// </summary>
        private class UnlockKeyValue : IComparable<UnlockKeyValue>
        {
            public string Key;
            public int Value;
            public UnlockKeyValue(string Key, int Value)
            {
                this.Key = Key;
                this.Value = Value;
            }

            public int CompareTo(UnlockKeyValue other)
            {
                return Value.CompareTo(other.Value);
            }
        }
    }
}
