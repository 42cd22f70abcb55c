using System;
using System.Collections;
using Assets.Scripts.Tools;
using UnityEngine;

#region AcceptedFriendRequest
/// <summary>
/// This data structure is needed to send an accepted friend request
/// </summary>
public struct AcceptedFriendRequest
{
	/// <summary>Gets or sets the account_id.</summary>
	public string Account_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the nickname.</summary>
	public string Nickname
	{
		get;
		set;
	}
	/// <summary>Gets or sets the privacy_level.</summary>
	public string Privacy_level
	{
		get;
		set;
	}
	/// <summary>Gets or sets the list_id.</summary>
	public string List_id
	{
		get;
		set;
	}
	/// <summary>Returns a <see cref="System.String" /> that represents the current <see cref="AcceptedFriendRequest" />.</summary>
	/// <returns>A <see cref="System.String" /> that represents the current <see cref="AcceptedFriendRequest" />.</returns>
	public override string ToString ()
	{
		return string.Format ("[AcceptedFriendRequest: Account_id={0}, Nickname={1}, Privacy_level={2}, List_id={3}]", Account_id, Nickname, Privacy_level, List_id);
	}
	
}
#endregion
#region Friend

/// <summary>
/// Friend data.
/// </summary>
public struct Friend
{
	/// <summary>Gets or sets the account_id.</summary>
	public string Account_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the fullname.</summary>
	public string Fullname
	{
		get;
		set;
	}
	/// <summary>Gets or sets the nickname.</summary>
	public string Nickname
	{
		get;
		set;
	}
	/// <summary>Gets or sets the privacy_level.</summary>
	public string Privacy_level
	{
		get;
		set;
	}
	/// <summary>Gets or sets the list_id.</summary>
	public string List_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the creation_time.</summary>
	public string Creation_time
	{
		get;
		set;
	}
	/// <summary>Returns a <see cref="System.String" /> that represents the current <see cref="Friend" />.</summary>
	/// <returns>A <see cref="System.String" /> that represents the current <see cref="Friend" />.</returns>
	public override string ToString ()
	{
		return string.Format ("[Friend: Account_id={0}, Fullname={1}, Nickname={2}, Privacy_level={3}, List_id={4}, Creation_time={5}]", Account_id, Fullname, Nickname, Privacy_level, List_id, Creation_time);
	}
}
#endregion

/// <summary>
/// Friend services.
/// </summary>
public class FriendServices  { 
	
	#region Private
	/// <summary>Parses a string and construct a Get Friend Arguments.</summary>
	/// <param name="data">Data.</param>
	static GetFriendEventArgs ToGetFriendEventArgs(string data)
	{
		try
		{
			// If the body is not a JSON object or has no "response" array, the null that results
			// throws below and lands in the catch, so malformed replies report failure instead of
			// escaping to the caller.
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			ArrayList limitedResult = decoded["response"] as ArrayList;
			// The array is sized to the server's list, so an empty "response" array gives an empty
			// result that still counts as success.
			Friend[] friends = new Friend[limitedResult.Count];
			for(int i = 0; i < limitedResult.Count; i++)
			{
				Hashtable friendData = limitedResult[i] as Hashtable;
				// Every field, creation_time included, is kept as the raw string the server sent;
				// nothing is parsed into numbers or dates here.
				friends[i] = new Friend()
				{
					Account_id = ServiceManager.Instance.DecodeString(friendData, "account_id"),
					Fullname = ServiceManager.Instance.DecodeString(friendData, "fullname"),
					Nickname = ServiceManager.Instance.DecodeString(friendData, "nickname"),
					Privacy_level = ServiceManager.Instance.DecodeString(friendData, "privacy_level"),
					List_id = ServiceManager.Instance.DecodeString(friendData, "list_id"),
					Creation_time = ServiceManager.Instance.DecodeString(friendData, "creation_time"),
				};			
			}
			return new GetFriendEventArgs(friends, true);
		}
		catch(Exception e)
		{
			// Any failure while reading the reply is logged and the raw body is handed back with
			// the failure flag, so the caller can still inspect what arrived.
			e.Message.Log();
			return new GetFriendEventArgs(data, false);
		}
	}
	
	/// <summary>Parses a string and construct an Incoming Friend Request Arguments.</summary>
	/// <param name="data">Data.</param>
	static GetFriendRequestEventArgs ToGetFriendRequestsEventArgs(string data)
	{
		try
		{
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			
			// Same shape as the friend list: a missing or non-array "response" throws and is
			// reported through the catch as a failed parse.
			ArrayList limitedResult = decoded["response"] as ArrayList;
			IncomingFriendRequest[] requests = new IncomingFriendRequest[limitedResult.Count];
			for(int i = 0; i < limitedResult.Count; i++)
			{
				Hashtable requestData = limitedResult[i] as Hashtable;
				requests[i] = new IncomingFriendRequest()
				{
					Requester_id = ServiceManager.Instance.DecodeString(requestData, "requester_id"),
					Recipient_id = ServiceManager.Instance.DecodeString(requestData, "recipient_id"),
					Fullname = ServiceManager.Instance.DecodeString(requestData, "fullname"),
					Nickname = ServiceManager.Instance.DecodeString(requestData, "nickname"),
					Privacy_level = ServiceManager.Instance.DecodeString(requestData, "privacy_level"),
					Message = ServiceManager.Instance.DecodeString(requestData, "message"),
					List_id = ServiceManager.Instance.DecodeString(requestData, "list_id"),
					Creation_time = ServiceManager.Instance.DecodeString(requestData, "creation_time"),
				};			
			}
			return new GetFriendRequestEventArgs(requests, true);
		}
		catch(Exception e)
		{
			e.Message.Log();
			return new GetFriendRequestEventArgs(data, false);
		}
	}
	#endregion Private
	
	#region Public
	
	/// <summary>
	/// Gets the friend list.
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="account_id">Account_id.</param>
	/// <param name="limit">Limit.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="start_time">Start_time.</param>
	public static void GetFriends(GetFriendEventHandler onSuccess,
	                              PlayLiveEventHandler onError,
	                              string account_id = null,
	                              int limit = 100,
	                              int offset = 0,
	                              string start_time = null)
	{		
		string api_string = "/friend";
		Hashtable fields = new Hashtable();
		
		// Only arguments the caller set are sent: a null account_id or start_time, a limit of zero
		// or less, and an offset of zero are left out. With the defaults, the body is
		// {"limit":"100"}.
		if(account_id != null)
		{
			fields.Add("account_id", account_id);
		}
		if(limit > 0)
		{
			// Numbers go out as strings, the same as every other field in these calls.
			fields.Add("limit", limit.ToString());
		}
		if(offset > 0)
		{
			fields.Add("offset", offset.ToString());
		}
		if(start_time != null)
		{
			fields.Add("start_time", start_time);
		}
		
		// Methods other than POST travel as an X-HTTP-Method-Override header on a POST. The
		// signature covers the API string plus the JSON body, so the path, its query and the
		// fields are all signed.
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			// When onSuccess is null the reply is never parsed; errors still reach onError
			// unchanged.
			if(onSuccess !=null)
			{
				onSuccess(s, ToGetFriendEventArgs(e.ToString()));
			}
		}, onError, api_string, fields, requireAuthentication: true, requestMethod: "GET");
	}
	
	/// <summary>
	/// Deletes the friend. You can delete one or multiple friends in once by using a list of identifier separated by a ","
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="ids">Friends ids to delete.</param>
	public static void DeleteFriend(BooleanEventHandler onSuccess,
	                                PlayLiveEventHandler onError,
	                                string ids)
	{
		// The ids are appended exactly as given, so "12,34" yields "/friend?ids=12,34". A null
		// value leaves "/friend?ids=", and with no fields the body sent is "{}".
		string api_string = "/friend?ids="+ids;
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			if(onSuccess !=null)
			{
				onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			}
		}, onError, api_string, null, requireAuthentication: true, requestMethod: "DELETE");
	}
	
	/// <summary>
	/// Gets the friend requests.
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="requestOrigin">RequestOrigin: INCOMING or OUTGOING.</param>
	/// <param name="limit">Limit.</param>
	/// <param name="offset">Offset.</param>
	public static void GetFriendRequests(GetFriendRequestEventHandler onSuccess,
	                                     PlayLiveEventHandler onError,
	                                     string requestOrigin,
	                                     int limit = 100,
	                                     int offset = 0)
	{		
		string api_string = "/friend/request";
		Hashtable fields = new Hashtable();
		
		// requestOrigin has no default but may be null, which leaves the filter out of the query.
		if(requestOrigin != null)
		{
			fields.Add("request_origin", requestOrigin);
		}
		if(limit > 0)
		{
			fields.Add("limit", limit.ToString());
		}
		if(offset > 0)
		{
			fields.Add("offset", offset.ToString());
		}
		
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			if(onSuccess !=null)
			{
				onSuccess(s, ToGetFriendRequestsEventArgs(e.ToString()));
			}
		}, onError, api_string, fields, requireAuthentication: true, requestMethod: "GET");
	}
	
	/// <summary>
	/// Creates a new friend request
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="requests">Requests : array of OutgoingFriendRequest.</param>
	/// <param name="message">Message.</param>
	/// <param name="privacyLevel">Privacy level.</param>
	/// <param name="listId">List identifier.</param>
	public static void CreateFriendRequest(BooleanEventHandler onSuccess,
	                                       PlayLiveEventHandler onError,
	                                       OutgoingFriendRequest[] requests,
	                                       string message = null,
	                                       string privacyLevel = null,
	                                       string listId = null)
	{		
		string api_string = "/friend/request";
		
		ArrayList requestList = new ArrayList();
		// A null requests array throws here, before any request is started.
		for(int i = 0; i < requests.Length; i++)
		{
			// Each entry becomes its own object even if every member is null; in that case it is
			// sent as an empty object, so the list length always matches the input.
			Hashtable request = new Hashtable();
			if(requests[i].Account_id != null)
			{
				request.Add("account_id", requests[i].Account_id);
			}
			if(requests[i].Nickname != null)
			{
				request.Add("nickname", requests[i].Nickname);
			}
			if(requests[i].Message != null)
			{
				request.Add("message", requests[i].Message);
			}
			if(requests[i].Privacy_level != null)
			{
				request.Add("privacy_level", requests[i].Privacy_level);
			}
			if(requests[i].List_id != null)
			{
				request.Add("list_id", requests[i].List_id);
			}
			requestList.Add(request);
		}
		
		// Top-level keys are camelCase ("privacyLevel", "listId") while the per-request keys are
		// snake_case. Renaming either changes the JSON the server receives.
		Hashtable fields = new Hashtable();
		
		if(message != null)
		{
			fields.Add("message", message);
		}
		if(privacyLevel != null)
		{
			fields.Add("privacyLevel", privacyLevel);
		}
		if(listId != null)
		{
			fields.Add("listId", listId);
		}
		// "requests" is always present, even as an empty list when the input array is empty.
		fields.Add("requests", requestList);
		
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			if(onSuccess !=null)
			{
				onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			}
		}, onError, api_string, fields, requireAuthentication: true, requestMethod: "POST");
	}
	
	/// <summary>
	/// Accepts the friend request.
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="requests">Requests.</param>
	/// <param name="privacyLevel">Privacy level.</param>
	/// <param name="listId">List identifier.</param>
	public static void AcceptFriendRequest(BooleanEventHandler onSuccess,
	                                       PlayLiveEventHandler onError,
	                                       AcceptedFriendRequest[] requests,
	                                       string privacyLevel = null,
	                                       string listId = null)
	{		
		string api_string = "/friend/request/acceptance";
		
		ArrayList requestList = new ArrayList();
		// Same per-entry rules as CreateFriendRequest: null members are dropped, but every entry
		// still adds one object.
		for(int i = 0; i < requests.Length; i++)
		{
			Hashtable request = new Hashtable();
			if(requests[i].Account_id != null)
			{
				request.Add("account_id", requests[i].Account_id);
			}
			if(requests[i].Nickname != null)
			{
				request.Add("nickname", requests[i].Nickname);
			}
			if(requests[i].Privacy_level != null)
			{
				request.Add("privacy_level", requests[i].Privacy_level);
			}
			if(requests[i].List_id != null)
			{
				request.Add("list_id", requests[i].List_id);
			}
			requestList.Add(request);
		}
		
		Hashtable fields = new Hashtable();
		
		if(privacyLevel != null)
		{
			fields.Add("privacyLevel", privacyLevel);
		}
		if(listId != null)
		{
			fields.Add("listId", listId);
		}
		fields.Add("requests", requestList);
		
		// Acceptance goes out as a POST to its own path rather than as a method override on the
		// request path.
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			if(onSuccess !=null)
			{
				onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			}
		}, onError, api_string, fields, requireAuthentication: true, requestMethod: "POST");
	}
	
	/// <summary>
	/// Cancels the friend request.
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="accountIds">Requests.</param>
	public static void CancelFriendRequest(BooleanEventHandler onSuccess,
	                                       PlayLiveEventHandler onError,
	                                       string[] accountIds)
	{		
		string api_string = "/friend/request?requests=[YOUR_API_KEY]";
		
		ArrayList requestList = new ArrayList();
		for(int i = 0; i < accountIds.Length; i++)
		{
			// A null id still adds an empty object here, so the list always has one entry per
			// input id.
			Hashtable request = new Hashtable();
			if(accountIds[i] != null)
			{
				request.Add("account_id", accountIds[i]);
			}
			requestList.Add(request);
		}
		
		Hashtable fields = new Hashtable();
		fields.Add("requests", requestList);
		
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			if(onSuccess !=null)
			{
				onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			}
		}, onError, api_string, fields, requireAuthentication: true, requestMethod: "DELETE");
	}
	
	/// <summary>
	/// Declines the friend request.
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="accountIds">Requests.</param>
	public static void DeclineFriendRequest(BooleanEventHandler onSuccess,
	                                        PlayLiveEventHandler onError,
	                                        string[] accountIds)
	{		
		string api_string = "/friend/request/declination?requests=[YOUR_API_KEY]";
		
		ArrayList requestList = new ArrayList();
		for(int i = 0; i < accountIds.Length; i++)
		{
			Hashtable request = new Hashtable();
			// Unlike cancelling, a null id is skipped entirely, so the list can be shorter than
			// the input or even empty.
			if(accountIds[i] != null)
			{
				request.Add("account_id", accountIds[i]);
				requestList.Add(request);
			}
		}
		
		Hashtable fields = new Hashtable();
		fields.Add("requests", requestList);
		
		// Declining is a POST to the declination path, not a DELETE.
		ServiceManager.Instance.ProcessRequest(delegate(object s, PlayLiveEventArgs e)
		{
			if(onSuccess !=null)
			{
				onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			}
		}, onError, api_string, fields, requireAuthentication: true, requestMethod: "POST");
	}

	#endregion Public
}

#region IncomingFriendRequest
/// <summary>Friend request data.</summary>
public struct IncomingFriendRequest
{
	/// <summary>Gets or sets the requester_id.</summary>
	public string Requester_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the recipient_id.</summary>
	public string Recipient_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the fullname.</summary>
	public string Fullname
	{
		get;
		set;
	}
	/// <summary>Gets or sets the nickname.</summary>
	public string Nickname
	{
		get;
		set;
	}
	/// <summary>Gets or sets the privacy_level.</summary>
	public string Privacy_level
	{
		get;
		set;
	}
	/// <summary>Gets or sets the message.</summary>
	public string Message
	{
		get;
		set;
	}
	/// <summary>Gets or sets the list_id.</summary>
	public string List_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the creation_time.</summary>
	public string Creation_time
	{
		get;
		set;
	}
	/// <summary>Returns a <see cref="System.String" /> that represents the current <see cref="IncomingFriendRequest" />.</summary>
	/// <returns>A <see cref="System.String" /> that represents the current <see cref="IncomingFriendRequest" />.</returns>
	public override string ToString ()
	{
		return string.Format ("[IncomingFriendRequest: Requester_id={0}, Recipient_id={1}, Fullname={2}, Nickname={3}, Privacy_level={4}, Message={5}, List_id={6}, Creation_time={7}]", Requester_id, Recipient_id, Fullname, Nickname, Privacy_level, Message, List_id, Creation_time);
	}
	
}
#endregion
#region OutgoingFriendRequest
/// <summary>Friend request data.</summary>
public struct OutgoingFriendRequest
{
	/// <summary>Gets or sets the account_id.</summary>
	public string Account_id
	{
		get;
		set;
	}
	/// <summary>Gets or sets the nickname.</summary>
	public string Nickname
	{
		get;
		set;
	}
	/// <summary>Gets or sets the message.</summary>
	public string Message
	{
		get;
		set;
	}
	/// <summary>Gets or sets the privacy_level.</summary>
	public string Privacy_level
	{
		get;
		set;
	}
	/// <summary>Gets or sets the list_id.</summary>
	public string List_id
	{
		get;
		set;
	}
	/// <summary>Returns a <see cref="System.String" /> that represents the current <see cref="OutgoingFriendRequest" />.</summary>
	/// <returns>A <see cref="System.String" /> that represents the current <see cref="OutgoingFriendRequest" />.</returns>
	public override string ToString ()
	{
		return string.Format ("[OutgoingFriendRequest: Account_id={0}, Nickname={1}, Message={2}, Privacy_level={3}, List_id={4}]", Account_id, Nickname, Message, Privacy_level, List_id);
	}
	
}
#endregion
