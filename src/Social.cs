/*
 * Wraps Facebook session check, login, logout and feed posting through the Prime31 FacebookAndroid
 * plugin behind a persistent singleton MonoBehaviour. Each operation owns one named slot in
 * listOfCallbacks. A call returns early while its slot is filled, otherwise stores the caller's
 * callback. That callback is then invoked once and cleared by whichever comes first: an inline
 * result, a plugin event handler registered in Start, or the Update timeout. On session open the
 * user and friend list are loaded into me and friends before login reports success. SocialPerson
 * holds one person's id, name and an avatar downloaded from the Graph picture URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Scripts.GamePlay.IngameManagement;
using Prime31;


public class SocialFramework : MonoBehaviour {
	
	private string linkToApp = "http://social.example/game-page";
	private string urlToImg = "http://content.example/facebookContent/gameIcon.jpg";
	
	
	public FacebookWeb webplayer;

    public static bool DebugMode = true;
	
	public static string AppID { get { return "YOUR_FACEBOOK_APP_ID"; } }
	public static string AppSecret { get { return "YOUR_FACEBOOK_APP_SECRET"; } }
	
	public string AccessToken { get { return Facebook.instance.accessToken; } }

    public static SocialFramework Instance { get; private set; }
    public SocialPerson me { get; private set; }
    public List<SocialPerson> friends { get; private set; }

    #region Callbacks

    /// <summary>
    /// Indexed in parallel with listOfNameCallbacks and delayOfCallbacks: the post slot waits 60,
    /// the other three wait 30.
    /// </summary>
    private List<float> listOfTimeOutCallbacks = new List<float>() {
        30,30,30,60
    };

    private List<string> listOfNameCallbacks = new List<string>() {
        "isLoginCallback",
        "loginCallback",
        "logoutCallback",
        "postCallback",
    };

    /// <summary>
    /// A null value marks the slot free. A call made with a null callback leaves the slot free, so
    /// the early-return guard does not block a repeat of that call.
    /// </summary>
    private Dictionary<string, Action<bool> > listOfCallbacks = new Dictionary<string, Action<bool>>();

    private List<float> delayOfCallbacks = new List<float>();

    /// <summary>
    /// True only while a login started with a non-null callback is still pending.
    /// </summary>
    public bool IsLoggingIntoFB { get { return listOfCallbacks["loginCallback"] != null; } }

    #endregion

    /// <summary>
    /// As a field initializer it reaches members only through the static Instance. It runs after me
    /// is set, counts each login toward HARRY_ACHI_05 and links the Facebook account. Its
    /// exceptions are swallowed, so the friends request still follows.
    /// </summary>
    private Action loginPrecallback = () =>
    {
        try
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_05");
            NetworkManager.Instance.AccountAttachProvider(Instance.me.id, Instance.AccessToken, delegate(bool result)
            {
            });
        }
        catch{
            
        }
    };

    private void Awake()
    {
        // Filling every slot here, before Start and Update run, keeps the string lookups in
        // handlers and API methods from missing a key.
        for (int i = 0; i < listOfNameCallbacks.Count; i++)
        {
            listOfCallbacks.Add(listOfNameCallbacks[i], null);
            delayOfCallbacks.Add(0);
        }
    }
    
    private void Start()
    {
        // A later copy removes only its own component and never subscribes, so each plugin event
        // is handled once.
        if(Instance != null)
        {
            Destroy(this);
            return;
        }
        DontDestroyOnLoad(this);
        Instance = this;
        
        friends = new List<SocialPerson>();

        // Both reauthorization handlers finish the continuation set by Post and then clear it.
        FacebookManager.reauthorizationSucceededEvent += () =>
        {
            Debug.Log("SocialFramework : reauthorizationSucceededEvent : result is true");
            if(callBackFromReauthorize != null)
                callBackFromReauthorize(true);
            callBackFromReauthorize = null;
        };
        
        FacebookManager.reauthorizationFailedEvent += delegate(P31Error error)
        {
            Debug.LogError("SocialFramework : reauthorizationSucceededEvent : result is false : " + error);  
            if(callBackFromReauthorize != null)
                callBackFromReauthorize(false);
            callBackFromReauthorize = null;
        };
        
        // Two chained Graph requests: login reports true only after both the user and the friend
        // list load, and false if either returns an error.
        FacebookManager.sessionOpenedEvent += () =>
        {
            Facebook.instance.graphRequest("me?fields=id,name", HTTPVerb.GET, delegate(string error, object obj){
                
                if(error != null)
                {
                    if(listOfCallbacks["loginCallback"] != null)
                        listOfCallbacks["loginCallback"](false);
                    listOfCallbacks["loginCallback"] = null;
                    
                    Debug.LogError(error);
                    return;
                }
                
                var data = obj as IDictionary;
                
                me = new SocialPerson() { 
                    id = data["id"].ToString(), 
                    name = data["name"].ToString()
                };
                
                Debug.Log("Me : " + me);

                loginPrecallback();

                Facebook.instance.graphRequest("me/friends?fields=id,name&limit=5000", HTTPVerb.GET, delegate(string error_friends, object obj_friends)
                {
                    if(error_friends != null)
                    {
                        if(listOfCallbacks["loginCallback"] != null)
                            listOfCallbacks["loginCallback"](false);
                        listOfCallbacks["loginCallback"] = null;
                        
                        Debug.LogError(error_friends);
                        return;
                    }
                    
                    // The friends response holds a "data" list of dictionaries, each with id and
                    // name; a single request asks for up to 5000.
                    var dataFriends = (IList)((IDictionary)obj_friends)["data"];
                    
                    if(dataFriends.Count == 0)
                    {
                        Debug.Log("Nobody likes you :C");
                    }
                    
                    Debug.Log("Friends count " + dataFriends.Count);

                    // Clearing first keeps a repeated login from duplicating entries; me is
                    // appended last, so friends includes the user.
                    friends.Clear();
                    
                    foreach (IDictionary friend in dataFriends) {
                        friends.Add(new SocialPerson() {
                            id = friend["id"].ToString(),
                            name = friend["name"].ToString()
                        });
                    }
                    friends.Add(me);

                    if(listOfCallbacks["loginCallback"] != null)
                        listOfCallbacks["loginCallback"](true);
                    listOfCallbacks["loginCallback"] = null;
                });
            });

            Debug.Log("SocialFramework : onLogin : result is true");
        };
        
        FacebookManager.loginFailedEvent += delegate(P31Error error)
        {
            if(listOfCallbacks["loginCallback"] != null)
                listOfCallbacks["loginCallback"](false);
            listOfCallbacks["loginCallback"] = null;
            Debug.LogError("SocialFramework : onLogin : result is false, reason : " + error);           
        };

        FacebookManager.dialogCompletedWithUrlEvent += delegate(string obj)
        {
            if(listOfCallbacks["postCallback"] != null){
                // Only a result URL containing "post_id" counts as a successful post; any other
                // URL reports false.
                if(obj.Contains("post_id"))
                {   
                    listOfCallbacks["postCallback"](true);
                    Debug.Log("SocialFramework : Post : success " + obj);
                }else{
                    listOfCallbacks["postCallback"](false);
                    Debug.Log("SocialFramework : Post : error " + obj);
                }
            }
            listOfCallbacks["postCallback"] = null;
        };
        
        FacebookManager.dialogFailedEvent += delegate(P31Error error)
        {
            if(listOfCallbacks["postCallback"] != null)
                listOfCallbacks["postCallback"](false);

            Debug.LogError("SocialFramework : Post : error : " + error);
            listOfCallbacks["postCallback"] = null;
        };

        // Initialised only after every handler above is subscribed.
        FacebookAndroid.init();
    }
    
    private void Update()
    {
        // Each frame adds timeOfOneFrame to every pending slot. A login still pending after 30
        // accumulated seconds gets false and its slot is freed; a free slot starts again from 0.
        for (int i = 0; i < listOfCallbacks.Count; i ++){
            // The index ties each dictionary key to its timeout and delay entries in the two
            // lists.
            string key = listOfNameCallbacks[i];
            if (listOfCallbacks[key] != null) {
                if (delayOfCallbacks[i] < listOfTimeOutCallbacks[i])
                {
                    delayOfCallbacks[i] += ImmortalManager.timeOfOneFrame;
                }else{
                    Debug.LogError("SocialFramework : unlock callback : " + key);
                    delayOfCallbacks[i] = 0;
                    
                    // Because the slot is cleared here, a plugin event arriving later finds it
                    // null and the caller is not called a second time.
                    listOfCallbacks[key](false);
                    listOfCallbacks[key] = null;
                }
            }else{
                delayOfCallbacks[i] = 0;
            }
        }
    }

	#region ********** API Facebook **********
    
    /// <summary>
    /// Answers at once from isSessionValid, so the slot is filled only for the duration of this
    /// call.
    /// </summary>
    public void IsLoginToFacebook(Action<bool> callback = null)
    {
        if (listOfCallbacks["isLoginCallback"] != null)
            return;

        if(DebugMode)
            Debug.LogError("SocialFramework : IsLoginToFacebook");

		listOfCallbacks["isLoginCallback"] = callback;      
        
        if(listOfCallbacks["isLoginCallback"] != null){
            listOfCallbacks["isLoginCallback"](FacebookAndroid.isSessionValid());
            listOfCallbacks["isLoginCallback"] = null;
        }
	}
	
    public void Login(Action<bool> callback = null)
    {
        if (listOfCallbacks["loginCallback"] != null)
            return;

        if(DebugMode)
            Debug.LogError("SocialFramework : Login");
        
        listOfCallbacks["loginCallback"] = callback;

		FacebookAndroid.login();
	}
	
    /// <summary>
    /// Reports true right after the logout request, without waiting on any plugin event.
    /// </summary>
    public void Logout(Action<bool> callback = null)
    {
        if (listOfCallbacks["logoutCallback"] != null)
            return;

        if(DebugMode)
            Debug.LogError("SocialFramework : Logout");
        
        listOfCallbacks["logoutCallback"] = callback;

        FacebookAndroid.logout();

        if(listOfCallbacks["logoutCallback"] != null)
            listOfCallbacks["logoutCallback"](true);
        listOfCallbacks["logoutCallback"] = null;
    }

    /// <summary>
    /// Set only by Post when publish permission is missing, and cleared by whichever
    /// reauthorization event fires.
    /// </summary>
    private Action<bool> callBackFromReauthorize;
    
    /// <summary>
    /// Returns true only when every requested name is among the session's granted permissions; with
    /// no names given it returns true.
    /// </summary>
    private bool checkPermissionSession(params string[] permissionToCheck)
    {
        List<string> grantedPermissions = new List<string>();
        FacebookAndroid.getSessionPermissions().ForEach(delegate(object obj) {
            grantedPermissions.Add(obj.ToString());
        });
        if(DebugMode)
            foreach (var x in grantedPermissions) {
                Debug.Log("SocialFramework : Granted premission : " + x);
            }

        foreach (string permissionCheck in permissionToCheck) {
            if (!grantedPermissions.Exists(x => x == permissionCheck))
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Opens the "stream.publish" feed dialog with the app link, icon, title as name and
    /// description as caption; the result arrives through the dialog events subscribed in Start.
    /// </summary>
    private void _Post(string title, string description)
    {
        var data = new Dictionary<string,string>()
        {
            {"link",linkToApp},
            {"name",title},
            {"picture", urlToImg},
            {"caption",description}
        };
        FacebookAndroid.showDialog("stream.publish", data);
    }

	public void Post(string title, string description, Action<bool> callback = null)
    {
        if (listOfCallbacks["postCallback"] != null)
            return;

        listOfCallbacks["postCallback"] = callback;      

        string[] permissionToCheck = {"publish_actions"};
        // Without publish_actions, posting waits for reauthorization; a failed reauthorization
        // reports false to the post slot.
        if(checkPermissionSession(permissionToCheck)){
            _Post(title, description);
        }else{
            callBackFromReauthorize = delegate(bool isSuccess) {
                if(isSuccess){
                    _Post(title, description);
                }else{
                    if(listOfCallbacks["postCallback"] != null)
                        listOfCallbacks["postCallback"](false);
                    listOfCallbacks["postCallback"] = null;
                }
            };
            FacebookAndroid.reauthorizeWithPublishPermissions(permissionToCheck, FacebookSessionDefaultAudience.Everyone);
        }
	} 
	
	#endregion
}



public class SocialPerson
{
    public string id;
    public string name;
    public Texture2D avatar;

    /// <summary>
    /// please call me before get avatar image from url
    /// </summary>
    public void LoadAvatar(Action onEndLoad = null, 
                            int width = 80,
                            int height = 80)
    {
        // The coroutine runs on SocialFramework.Instance, so that component must already have
        // started.
        SocialFramework.Instance.StartCoroutine( getImage(onEndLoad, width, height) );        
    }

    public string GetUrlImage
        (int width = 80,
         int height = 80)
    {
        // Example: width 80 and height 80 request the picture for this id with
        // "?width=80&height=80".
        return "https://graph.facebook.com/" + id + "/picture?width=" + width + "&height=" + height;
    }

    IEnumerator getImage(Action onEndLoad, int width, int height)
    {
        WWW www = new WWW(GetUrlImage(width, height));
        yield return www;
        
        // onEndLoad runs only after the downloaded texture is assigned and the request is
        // disposed.
        avatar = www.texture;
        www.Dispose();

        if(onEndLoad != null)
            onEndLoad();

        yield break;
    }
    
    public override string ToString()
    {
        return string.Format ("[SocialPerson] : name {0}, id {1}", name, id);
    }
}
