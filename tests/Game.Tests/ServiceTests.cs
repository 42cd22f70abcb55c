/*
 * Runs service calls end to end inside an isolated game process against the shared Server fixture.
 * Each public static scenario starts the game as a guest. It then makes its calls through Call or
 * Done, which run engine frames until a handler answers, and packs what it read into one
 * '|'-joined string. The matching fact runs that method through Isolated.Run with the fixture's
 * port and a new temporary data folder, splits the string and checks it, sometimes against the
 * fixture's recorded server state. Account ids are replaced by letters before returning, so the
 * expected strings stay the same from run to run.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The services' public calls that nothing in the game calls, each after a start-up as a guest.</summary>
    public class ServiceTests : IClassFixture<Server>
    {
        /// <summary>
        /// xUnit shares this fixture across the class's tests; the facts read its Port to point
        /// each isolated launch at it and its State to check what the server recorded.
        /// </summary>
        private readonly Server _server;

        public ServiceTests(Server server)
        {
            _server = server;
        }

        /// <summary>Makes the call and runs frames until one of its handlers answers; an error handler fails the test.</summary>
        private static T Call<T>(Action<Action<T>, PlayLiveEventHandler> call) where T : class
        {
            // The handlers capture these two locals and the wait polls them, so a success handler
            // that hands over null leaves result null and the wait runs on to its limit.
            T result = null;
            string error = null;
            // A null error message is stored as "error", so a failure still ends the wait and then
            // fails Assert.Null.
            call(r => result = r, (s, e) => error = e.Message ?? "error");
            // Fails with "no answer" if neither handler has run before RunUntil's limit of 5 is
            // reached.
            Assert.True(Engine.RunUntil(() => result != null || error != null, 5f), "no answer");
            Assert.Null(error);
            // Any exception the engine caught while running frames also fails the call, even when
            // the service answered.
            Assert.Empty(Engine.Exceptions);
            return result;
        }

        /// <summary>
        /// Wraps calls whose success handler is a BooleanEventHandler: the (sender, args) handler
        /// passes its args on to Call, and the answer is reduced to IsSucceed.
        /// </summary>
        private static bool Done(Action<BooleanEventHandler, PlayLiveEventHandler> call)
        {
            return Call<BooleanEventArgs>((ok, err) => call((s, e) => ok(e), err)).IsSucceed;
        }

        private static string Me()
        {
            // Reads the current session, so after SignUp or LogIn it names the newly signed-in
            // account.
            return ServiceManager.Instance.CurrentSession.AccountID;
        }

        private static void Start(int port, string dataPath)
        {
            Launch.Prepare(port, dataPath);
            Assert.True(Launch.Start());
        }

        private static void LogIn(string email, string password)
        {
            Assert.True(Call<SessionEventArgs>((ok, err) => AccountServices.Login((s, e) => ok(e), err, email, password)).IsSucceed);
        }

        /// <summary>
        /// Registers with the fixed password "mdp" and logs in, which leaves the new account
        /// current. Callers build each e-mail from A's id with a different prefix.
        /// </summary>
        private static string SignUp(string email)
        {
            Assert.True(Done((ok, err) => AccountServices.Register(ok, err, "Joueur", email, "mdp", "standard")));
            LogIn(email, "mdp");
            return Me();
        }

        /// <summary>
        /// B asks A, withdraws and asks again; C asks A with the call's message; A declines B, accepts C, then deletes C.
        /// Answers A's incoming requests, each "account:message" | B's outgoing after the withdrawal:after asking again | A's friends | after the deletion.
        /// </summary>
        public static string Friends(int port, string dataPath)
        {
            Start(port, dataPath);
            // A is the guest from the start-up. Its stored e-mail and password are kept so the
            // scenario can log back in as A after signing up B and C.
            string a = Me(), email = PlayerPrefs.GetString("emailAddress"), password = PlayerPrefs.GetString("password");
            // origin chooses which side of the current session's requests is listed, "OUTGOING" or
            // "INCOMING".
            Func<string, IncomingFriendRequest[]> requests = origin => Call<GetFriendRequestEventArgs>((ok, err) => FriendServices.GetFriendRequests((s, e) => ok(e), err, origin)).Requests;
            Func<string> friends = () => string.Join(",", Call<GetFriendEventArgs>((ok, err) => FriendServices.GetFriends((s, e) => ok(e), err)).Friends.Select(f => f.Account_id));
            // Every request goes to A from whoever is logged in at the time. message is the
            // request's own text and callMessage the call-level one.
            Action<string, string> ask = (message, callMessage) => Assert.True(Done((ok, err) => FriendServices.CreateFriendRequest(ok, err, new[] { new OutgoingFriendRequest { Account_id = a, Message = message } }, callMessage)));

            // B is now the current session, so the next requests come from B.
            string b = SignUp("b" + a + "@joueur.example");
            ask("salut", null);
            Assert.True(Done((ok, err) => FriendServices.CancelFriendRequest(ok, err, new[] { a })));
            // Counts B's outgoing requests after the withdrawal; the fact expects 0.
            string withdrawn = requests("OUTGOING").Length.ToString();
            // The fact expects the incoming entry "B:on joue ?", so the request's own message is
            // kept over the call message "ignore".
            ask("on joue ?", "ignore");
            withdrawn += ":" + string.Join(",", requests("OUTGOING").Select(q => q.Recipient_id));
            string c = SignUp("c" + a + "@joueur.example");
            // C sends no request message and the call message "bonjour"; the fact expects
            // "C:bonjour".
            ask(null, "bonjour");
            // Logs back in as A, whose incoming list now holds the requests from B and C.
            LogIn(email, password);
            string incoming = string.Join(",", requests("INCOMING").Select(q => q.Requester_id + ":" + q.Message));
            Assert.True(Done((ok, err) => FriendServices.DeclineFriendRequest(ok, err, new[] { b })));
            Assert.True(Done((ok, err) => FriendServices.AcceptFriendRequest(ok, err, new[] { new AcceptedFriendRequest { Account_id = c } })));
            // Expected "C:0": C is A's only friend, and after the decline and the accept no
            // incoming requests are left.
            string accepted = friends() + ":" + requests("INCOMING").Length;
            Assert.True(Done((ok, err) => FriendServices.DeleteFriend(ok, err, c)));
            // Ids differ on every run, so they become letters. For example, "idB:on joue
            // ?,idC:bonjour" becomes "B:on joue ?,C:bonjour". The last part, the friends after the
            // deletion, is expected to be empty.
            return string.Join("|", incoming.Replace(b, "B").Replace(c, "C"), withdrawn.Replace(a, "A"), accepted.Replace(c, "C"), friends());
        }

        [Fact]
        public void FriendRequestsAreAskedWithdrawnDeclinedAcceptedAndTheFriendDeleted()
        {
            // Isolated.Run calls the static method by name with the port and a new temporary
            // folder; its object result is cast back to the joined string.
            string[] r = ((string)Isolated.Run(GetType(), nameof(Friends), _server.Port, Launch.TempFolder())).Split('|');
            Assert.Equal("B:on joue ?,C:bonjour", r[0]);
            Assert.Equal("0:A", r[1]);
            Assert.Equal("C:0", r[2]);
            Assert.Equal("", r[3]);
        }

        /// <summary>Registers the device for two channels; answers the registration id.</summary>
        public static string Push(int port, string dataPath)
        {
            Start(port, dataPath);
            // The args parameter is named a because the enclosing local already uses e. The call
            // registers "android" with the channels "tournoi" and "bonus" and the language "fr".
            var e = Call<PushNotificationRegistrationEventArgs>((ok, err) => PushNotificationServices.Registration((s, a) => ok(a), err, "android", new[] { "tournoi", "bonus" }, "fr"));
            Assert.True(e.IsSucceed);
            // Returns the registration id and the registering account, so the fact can look the
            // record up by id and check its owner.
            return e.RegistrationID + "|" + Me();
        }

        [Fact]
        public void PushRegistrationRecordsTheChannels()
        {
            string[] r = ((string)Isolated.Run(GetType(), nameof(Push), _server.Port, Launch.TempFolder())).Split('|');
            // Looks up the server's record under the id the game received.
            var registration = _server.State.PushRegistrations[r[0]];
            Assert.Equal(r[1], registration.AccountId);
            // The sequences are compared in order, so the channels must be stored as they were
            // sent.
            Assert.Equal(new[] { "tournoi", "bonus" }, registration.Channels);
        }

        /// <summary>
        /// Account info; password change (refused with a wrong old password); logout; reset of the forgotten password while logged out; Facebook register and connect.
        /// Answers the e-mail and connected flag read back | the e-mail | logins with the old and new passwords after the change,
        /// then after the reset | the session logged out | the Facebook session's account.
        /// </summary>
        public static string Account(int port, string dataPath)
        {
            Start(port, dataPath);
            string email = PlayerPrefs.GetString("emailAddress"), password = PlayerPrefs.GetString("password");
            // Unlike LogIn, this treats a refused login as an answer: it returns "False," instead
            // of failing, so attempts with wrong passwords can be recorded.
            Func<string, string> logIn = p =>
            {
                SessionEventArgs session = null;
                string error = null;
                AccountServices.Login((s, e) => session = e, (s, e) => error = e.Message, email, p);
                Assert.True(Engine.RunUntil(() => session != null || error != null, 5f));
                // Gives "True," or "False,". The four attempts concatenate to the expected
                // "False,True,False,True,".
                return (session != null && session.IsSucceed) + ",";
            };
            // Read before any change, using the guest's own id.
            var info = Call<AccountEventArgs>((ok, err) => AccountServices.GetAccountInfo((s, e) => ok(e), err, Me()));
            string refused = null;
            // Uses the wrong old password "faux". Each handler sets refused, and only the error
            // handler's value passes the next check.
            AccountServices.ChangePassword((s, e) => refused = "accepted", (s, e) => refused = "refused", "faux", "autre");
            Assert.True(Engine.RunUntil(() => refused != null, 5f));
            Assert.Equal("refused", refused);
            Assert.True(Done((ok, err) => AccountServices.ChangePassword(ok, err, password, "nouveau")));
            // After the change, the old password fails and "nouveau" works. The session id is read
            // after these logins and before the logout, so the fact can check that the server
            // dropped it.
            string logins = logIn(password) + logIn("nouveau"), ended = ServiceManager.Instance.CurrentSession.SessionID;
            Assert.True(Done((ok, err) => AccountServices.Logout(ok, err)));
            // Resets the password to "oublie" while logged out. Afterwards "nouveau" is expected
            // to fail and "oublie" to succeed.
            Assert.True(Done((ok, err) => AccountServices.ResetPassword(ok, err, email, "oublie")));
            logins += logIn("nouveau") + logIn("oublie");
            // Registers and then connects with the same token and id. Me() at the end reads the
            // Facebook session's account.
            Assert.True(Done((ok, err) => AccountServices.RegisterWithFacebook(ok, err, "fb-token", "fb-42")));
            Assert.True(Call<SessionEventArgs>((ok, err) => AccountServices.ConnectWithFacebook((s, e) => ok(e), err, "fb-token", "fb-42")).IsSucceed);
            return string.Join("|", info.EmailAddress + "," + info.IsConnected, email, logins, ended, Me());
        }

        [Fact]
        public void AccountCallsChangeAndResetThePasswordAndConnectThroughFacebook()
        {
            string[] r = ((string)Isolated.Run(GetType(), nameof(Account), _server.Port, Launch.TempFolder())).Split('|');
            // The read-back e-mail must equal the stored one, and the connected flag must be True.
            Assert.Equal(r[1] + ",True", r[0]);
            Assert.Equal("False,True,False,True,", r[2]);
            // The session that was logged out must no longer be live on the server.
            Assert.Null(_server.State.FindLiveSession(r[3]));
            Assert.Equal("fb-42", _server.State.GetAccount(r[4]).Providers["facebook"]);
        }

        /// <summary>
        /// Creates an achievement, updates it, unlocks and locks it, deletes it. Answers
        /// "code,title,value,unlocked" as listed after the update | after the unlock | after the lock | after the deletion.
        /// </summary>
        public static string Achievements(int port, string dataPath)
        {
            Start(port, dataPath);
            // Lists the current account's achievements with "1" as the first argument and keeps
            // only TEST_ACHI, formatted as "code,title,value,unlocked". After the deletion it
            // yields an empty string.
            Func<string> listed = () => string.Join(",", Call<GetAchievementsEventArgs>((ok, err) => AchievementServices.GetAchievements((s, e) => ok(e), err, "1", Me()))
                .Achievements.Where(a => a.AchievementCode == "TEST_ACHI").Select(a => a.AchievementCode + "," + a.Title + "," + a.Value + "," + a.IsUnlocked));
            // Builds a one-entry text list under the key "fr".
            Func<string, KeyValue[]> fr = text => new[] { new KeyValue("fr", text) };
            // Creates TEST_ACHI with a title, a to-do text, a done text and the value 10. The
            // returned AchievementID is what Update needs.
            var created = Call<CreateAchievementEventArgs>((ok, err) => AchievementServices.Create((s, e) => ok(e), err, "1", "TEST_ACHI", fr("Essai"), fr("A faire"), fr("Fait"), 10));
            Assert.True(created.IsSucceed);
            // Changes the title to "Essai 2" and the value to 20, which every later listing shows.
            Assert.True(Call<CreateAchievementEventArgs>((ok, err) => AchievementServices.Update((s, e) => ok(e), err, "1", created.AchievementID, "TEST_ACHI", fr("Essai 2"), fr("A faire"), fr("Fait"), 20)).IsSucceed);
            string updated = listed();
            Assert.True(Done((ok, err) => AchievementServices.Unlock(ok, err, "TEST_ACHI")));
            string unlocked = listed();
            Assert.True(Done((ok, err) => AchievementServices.Lock(ok, err, "TEST_ACHI")));
            string locked = listed();
            Assert.True(Done((ok, err) => AchievementServices.DeleteAchievement(ok, err, "1", "TEST_ACHI")));
            return string.Join("|", updated, unlocked, locked, listed());
        }

        [Fact]
        public void AnAchievementIsCreatedUpdatedUnlockedLockedAndDeleted()
        {
            string[] r = ((string)Isolated.Run(GetType(), nameof(Achievements), _server.Port, Launch.TempFolder())).Split('|');
            Assert.Equal(new[] { "TEST_ACHI,Essai 2,20,False", "TEST_ACHI,Essai 2,20,True", "TEST_ACHI,Essai 2,20,False", "" }, r);
        }

        /// <summary>
        /// The billing price points for France, then a buy button for the SMS one. Answers "type=id" pairs | price | buy URL | type.
        /// </summary>
        public static string Allopass(int port, string dataPath)
        {
            Start(port, dataPath);
            string points = null, price = null;
            // The handler joins the found pairs as "key=value". The failure callback writes
            // "error" instead, so the wait ends on either answer and the fact's comparison shows
            // the failure.
            ServiceManager.Instance.ProcessRequestAllopassGET((found, data, data2, count) => points = string.Join(",", found.Select(p => p.Key + "=" + p.Value)),
                () => points = "error", "onetime/pricing", new Hashtable { { "country_code", "FR" } }, null, "", "1");
            Assert.True(Engine.RunUntil(() => points != null, 5f));
            // Makes the button for price point 1101 and answers "amount|url|type". Joined after
            // the points, the whole result splits into four parts: points, price, URL and type.
            ServiceManager.Instance.ProcessRequestAllopass((amount, url, type) => price = amount + "|" + url + "|" + type,
                () => price = "error", "onetime/button", new Hashtable { { "pricepoint_id", "1101" }, { "product_name", "50 jetons" } });
            Assert.True(Engine.RunUntil(() => price != null, 5f));
            Assert.Empty(Engine.Exceptions);
            return points + "|" + price;
        }

        [Fact]
        public void TheBillingServiceListsPricesAndMakesAnUnpaidButton()
        {
            string[] r = ((string)Isolated.Run(GetType(), nameof(Allopass), _server.Port, Launch.TempFolder())).Split('|');
            // Each payment type is paired with its price point id; 1101, the SMS one, is the id
            // the button used.
            Assert.Equal("SMS=1101,Audiotel=1102,CreditCard=1103,InternetPlus=1104,Neosurf=1105,Hipay=1106,Paysafecard=1107,InternetBox=1108", r[0]);
            Assert.Equal("1.50 EUR", r[1]);
            // Single fails unless exactly one button was recorded. Its id completes the expected
            // buy URL.
            var button = _server.State.BillingButtons.Values.Single();
            Assert.Equal("https://api.allopass.com/rest/buy/" + button.Id, r[2]);
            Assert.Equal("SMS", r[3]);
        }
    }
}
