/*
 * Static wrappers that send account and session requests through
 * ServiceManager.Instance.ProcessRequest and turn each raw reply into event args before calling
 * the caller's success handler. Login and the three Connect calls post to /session and parse the
 * reply with CreateSessionEventArgs, which also replaces ServiceManager.Instance.CurrentSession
 * and stores the returned access token in PlayerPrefs. Logout, Register and the password calls
 * reduce the reply to a boolean result, and GetAccountInfo decodes one account. Error handlers go
 * straight to ProcessRequest, while the parsers here log a parse failure and return unsuccessful
 * args rather than throwing.
 */
using System;
using System.Collections;
using UnityEngine;
using Assets.Scripts.Tools;

public class AccountServices
{
	
	#region static stuff
	/// <summary>
	/// Expects a reply shaped as {"response": {account_id, app_id, session_id, expiration_time,
	/// access_token}}. A missing key makes ToString throw on null, which lands in the catch. The
	/// session is assigned before the token is read. A reply without access_token therefore still
	/// replaces CurrentSession, but the caller gets failed args.
	/// </summary>
	private static SessionEventArgs CreateSessionEventArgs(string data, bool createSession = true, bool refreshAccessTokenIfExists = true)
	{
		try
		{
			// If the text is not a JSON object, the as-cast yields null and the indexer below
			// throws, so that case also ends in the catch.
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			Hashtable response = decoded ["response"] as Hashtable;
			SessionEventArgs args = new SessionEventArgs(response ["account_id"].ToString(), response ["app_id"].ToString(), response ["session_id"].ToString(), response ["expiration_time"].ToString(), true);
			if (createSession) 
			{
				ServiceManager.Instance.CurrentSession = new Session(args.SessionID, args.AccountID, args.ApplicationID, args.ExpirationTime);
			}

			// If we get any access token then by default refresh it in the playerprefs.

			if (refreshAccessTokenIfExists)
			{
				string access_token = response ["access_token"].ToString();
				PlayerPrefs.SetString("evmeria_access_token", access_token);
			}

			return args;
		}
		catch (Exception e)
		{
			Utils.Log(e.Message);
			// Failed args carry the raw reply text, so handlers can inspect what the server sent.
			return new SessionEventArgs(data, false);
		}
	}

	/// <summary>
	/// Reads the four keys from the top level of the object, not from under "response". It returns
	/// nothing and does not touch the stored access token. On any failure it only logs, so
	/// CurrentSession keeps its previous value.
	/// </summary>
	public static void CreateSessionFromJSON(string data)
	{
		try
		{
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			SessionEventArgs args = new SessionEventArgs(decoded ["account_id"].ToString(), decoded ["app_id"].ToString(), decoded ["session_id"].ToString(), decoded ["expiration_time"].ToString(), true);
			ServiceManager.Instance.CurrentSession = new Session(args.SessionID, args.AccountID, args.ApplicationID, args.ExpirationTime);
		}
		catch (Exception e)
		{
			Utils.Log(e.Message);
		}
	}
	
	/// <summary>
	/// The response is an array, and only its first element is decoded. An empty array throws an
	/// index exception, which is caught and becomes failed args holding the raw data.
	/// </summary>
	private static AccountEventArgs ToAccountEventArgs(string data)
	{
		try
		{
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			ArrayList response = decoded ["response"] as ArrayList;
			Hashtable account = response [0] as Hashtable;
			AccountEventArgs args = new AccountEventArgs
			{ 
				AccountID = ServiceManager.Instance.DecodeString(account, "account_id"),
				PhoneNumber = ServiceManager.Instance.DecodeString(account, "phone_number"),
				UpdateTime = ServiceManager.Instance.DecodeString(account, "update_time"),
				PictureID = ServiceManager.Instance.DecodeString(account, "picture_id"),
				Locale = ServiceManager.Instance.DecodeString(account, "locale"),
				PictureUrl = ServiceManager.Instance.DecodeString(account, "picture_url"),
				CreationTime = ServiceManager.Instance.DecodeString(account, "creation_time"),
				FullName = ServiceManager.Instance.DecodeString(account, "fullname"),
				EmailAddress = ServiceManager.Instance.DecodeString(account, "email_address"),
				IsConnected = ServiceManager.Instance.DecodeBool(account, "is_connected"),
				IsSucceed = true
			};
			return args;
		}
		catch (Exception e)
		{
			Utils.Log(e.Message);
			return new AccountEventArgs(data, false);
		}
	}
	#endregion
	
	#region Login
	public static void Login(SessionEventHandler onSuccess, PlayLiveEventHandler onError, string email, string password)
	{
        string url = "/session";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("email_address", email);
		parameters.Add("password", password);
		ServiceManager.Instance.ProcessRequest(
			(s, e) =>
			{
                // With default flags the parser both installs the new session and refreshes the
                // stored access token before onSuccess runs.
                if (onSuccess != null) onSuccess(s, AccountServices.CreateSessionEventArgs(e.ToString()));
			},
			onError, url, parameters, false, "POST"
		);
	}
	#endregion
	#region Connect
	/// <summary>
	/// provider_name.ToString() throws on a null provider before any request is sent. Other null
	/// arguments are added to the parameters unchanged. expiration_time is the only optional field
	/// and is sent only when given.
	/// </summary>
	public static void Connect(SessionEventHandler onSuccess, PlayLiveEventHandler onError, string provider_name, string consumer_key, string consumer_secret, string access_token, string request_token, string token_secret, string protocol_version, string expiration_time = null)
	{
		string url = "/session";
		Hashtable parameters = new Hashtable(); 
		parameters.Add ("provider_name", provider_name.ToString ());
		parameters.Add ("consumer_key", consumer_key); 
		parameters.Add ("consumer_secret", consumer_secret); 
		parameters.Add ("access_token", access_token);
		parameters.Add("request_token", request_token);
		parameters.Add("token_secret", token_secret);
		parameters.Add ("protocol_version", protocol_version); 
		if (expiration_time != null)
		{
			parameters.Add ("expiration_time", expiration_time);
		}
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, AccountServices.CreateSessionEventArgs(e.ToString(), true, true));
			},
			onError, url, parameters, false, "POST"
		);
	}
	#endregion
	#region ConnectWithFacebook
	/// <summary>
	/// Same /session POST as Connect, with the provider fixed to "facebook". Only the token and
	/// user id are sent.
	/// </summary>
	public static void ConnectWithFacebook(SessionEventHandler onSuccess, PlayLiveEventHandler onError, string accessToken, string userID)
	{
        string url = "/session";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("provider_name", "facebook");
		parameters.Add("access_token", accessToken);
		parameters.Add("user_id", userID);
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, AccountServices.CreateSessionEventArgs(e.ToString(), true, true));
			},
			onError, url, parameters, false, "POST"
		);
	}
	#endregion
	#region ConnectWithEvmeRia
	/// <summary>
	/// Besides creating the session, this seeds two per-account timestamps in PlayerPrefs. Each key
	/// is a fixed prefix followed by CurrentSession.AccountID.
	/// </summary>
	public static void ConnectWithEvmeRia(SessionEventHandler onSuccess, PlayLiveEventHandler onError, string accessToken, string userID)
	{
		string url = "/session";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("provider_name", "evmeRia");
		parameters.Add("access_token", accessToken);
		parameters.Add("user_id", userID);
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
		    {
			   // onSuccess runs first, so handlers see the session before the timestamps exist. If
			   // CreateSessionEventArgs failed, CurrentSession is still the previous one, and the
			   // keys below use that account id; with none, nothing is written.
			   if (onSuccess != null) onSuccess(s, AccountServices.CreateSessionEventArgs(e.ToString(), true, true));
			   if (ServiceManager.Instance.CurrentSession == null) return;
			   // "#" is the fallback returned when the key is absent. A timestamp is therefore
			   // written only on the first successful connect for that account and is never
			   // overwritten here.
			   if(PlayerPrefs.GetString("lastTimeOfOfflineRefillToken" + ServiceManager.Instance.CurrentSession.AccountID,"#")=="#")
			   {
			      PlayerPrefs.SetString ("lastTimeOfOfflineRefillToken" + ServiceManager.Instance.CurrentSession.AccountID, DateTime.Now.ToString ());
			   }
			   
			   if(PlayerPrefs.GetString("lastTimeOnOnlineRefillToken" + ServiceManager.Instance.CurrentSession.AccountID,"#")=="#")
			   {
			    // With a running tournament, the stamp is its ServerTime plus seconds since app
			    // start. For example, ServerTime 12:00:00 and realtimeSinceStartup 90.5 give
			    // 12:01:30.5. Otherwise the local DateTime.Now is used. Both are stored in the
			    // current culture's ToString format.
			    if(NetworkManager.Instance.CurrentlyRunningTournament!=null)
   			    {
    				PlayerPrefs.SetString ("lastTimeOnOnlineRefillToken" + ServiceManager.Instance.CurrentSession.AccountID,(NetworkManager.Instance.CurrentlyRunningTournament.ServerTime +TimeSpan.FromSeconds( Time.realtimeSinceStartup)).ToString());
				}
				else
				{
					PlayerPrefs.SetString ("lastTimeOnOnlineRefillToken" + ServiceManager.Instance.CurrentSession.AccountID, DateTime.Now.ToString ());
				}
		   	   }
		    }, onError, url, parameters, false, "POST"
		);
	}
	#endregion
	#region Logout
	/// <summary>
	/// Sends DELETE /session with no parameters. CurrentSession is not cleared by this method.
	/// </summary>
	public static void Logout(BooleanEventHandler onSuccess, PlayLiveEventHandler onError)
	{
        string url = "/session";
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			},
			onError, url, null, true, "DELETE"
		);
	}
	#endregion
	#region Register
	/// <summary>
	/// gender defaults to "male" when omitted. accountType is passed through as given.
	/// </summary>
	public static void Register (BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string name, string email, string password, string accountType, string gender ="male")
	{ 
		string url = "/account"; 
		Hashtable parameters = new Hashtable(); 
		parameters.Add ("fullname", name); 
		parameters.Add ("email_address", email); 
		parameters.Add ("password", password); 
		parameters.Add ("account_type", accountType);
		parameters.Add("gender",gender);
		ServiceManager.Instance.ProcessRequest( 
			(s, e) => 
			{ 
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString())); 
			},
			onError, url, parameters, false, "POST" 
		); 
	}
	#endregion
	#region RegisterWithFacebook
	public static void RegisterWithFacebook(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string accessToken, string userID)
	{
        string url = "/account";
		Hashtable parameters = new Hashtable();
		parameters.Add("provider_name", "facebook");
		parameters.Add("access_token", accessToken);
		parameters.Add("user_id", userID);
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			},
			onError, url, parameters, false, "POST"
		);
	}
	#endregion
	#region ChangePassword
	public static void ChangePassword(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string oldPassword, string newPassword)
	{
        string url = "/account/password";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("old_password", oldPassword);
		parameters.Add("new_password", newPassword);

		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			},
			onError, url, parameters, true, "PUT"
		);
	}
	#endregion
	#region ResetPassword
	/// <summary>
	/// Hands onSuccess straight to ProcessRequest, so its caller receives the unparsed reply and
	/// must decode request_id itself.
	/// </summary>
	private static void ResetPasswordRequest(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string email_address)
	{
		string url = "/account/password/reset/request";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("email_address", email_address);
		ServiceManager.Instance.ProcessRequest(
			onSuccess,
			onError, url, parameters, true, "POST"
			);
	}
	/// <summary>
	/// Two chained requests: first a reset request for the email, then, inside its success
	/// callback, a POST of the new password. The second request carries the request_id returned by
	/// the first. onSuccess fires only after the second reply.
	/// </summary>
	public static void ResetPassword(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string email, string newPassword)
	{
		ResetPasswordRequest((s,e) => {					
			string url = "/account/password/reset"; 
			Hashtable parameters = new Hashtable(); 
			// If request_id cannot be read, the error is only logged and the second request is
			// still sent, without request_id.
			try 
			{ 
				Hashtable decoded = MiniJSON.JsonDecode (e.ToString()) as Hashtable; 
				Hashtable response = decoded ["response"] as Hashtable; 
				parameters.Add ("request_id", response ["request_id"].ToString()); 
			} 
			catch (Exception ee) 
			{ 
                Utils.Log(ee.Message); 
			} 
			parameters.Add("new_password", newPassword);
			ServiceManager.Instance.ProcessRequest( 
				(s2,e2) =>
				{
                    if (onSuccess != null) onSuccess(s2, ServiceManager.Instance.ToBooleanEventArgs(e2.ToString())); 
				},
				onError, url, parameters, true, "POST" 
				);
		}, onError, email);
	}
	#endregion
	#region GetAccountInfo
	/// <summary>
	/// ids, and start_time when positive, go both into the query string and into the parameters.
	/// For example, ids "a,b" with startTime 100 gives "/account?ids=a,b&amp;start_time=100", and a
	/// startTime of 0 or less adds nothing.
	/// </summary>
	public static void GetAccountInfo(AccountEventArgsEventHandler onSuccess, PlayLiveEventHandler onError, string ids, int startTime = 0)
	{
		string url = "/account?ids="+ids;
		if (startTime > 0)
		{
			url += "&start_time=" + startTime.ToString();
		}
		Hashtable parameters = new Hashtable();
		parameters.Add("ids", ids);
		if (startTime > 0)
		{
			parameters.Add("start_time", startTime.ToString());
		}
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, AccountServices.ToAccountEventArgs(e.ToString()));
			},
			onError, url, parameters, true, "GET"
		);
	}
	#endregion
}
