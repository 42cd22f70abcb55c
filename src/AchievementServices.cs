/*
 * Defines achievement records and static calls that create, update, unlock, lock, delete and list
 * achievements through ServiceManager.Instance.ProcessRequest. Create and Update send localized
 * titles and descriptions as locale/content arrays built by CreateKeyValueArrayList, and both read
 * the returned achievement_id with ToCreateAchievementEventArgs. GetAchievements turns the reply's
 * response.data list into Achievement objects and picks display text for one fixed language.
 * Unlock, Lock and DeleteAchievement reduce the reply to a boolean result.
 */
using System;
using System.Collections;
using Assets.Scripts.Tools;

/// <summary>
/// The plural arrays keep every locale as KeyValue pairs, with Key holding the locale and Value the
/// text. The singular Title and description properties hold the text picked for a single locale.
/// </summary>
public class Achievement
{
	public Achievement(){}
	/// <summary>
	/// The parameter order differs from the property order, so positional callers must follow this
	/// signature exactly.
	/// </summary>
	public Achievement (string Title, string AchievementCode, string DescriptionAfter, int Value, bool IsUnlocked, KeyValue[] DescriptionsAfter, string AchievementID, KeyValue[] Titles, KeyValue[] DescriptionsBefore, int ObjectStatus, string DescriptionBefore, bool IsHidden)
	{
		this.Title = Title;
		this.AchievementCode = AchievementCode;
		this.DescriptionAfter = DescriptionAfter;
		this.Value = Value;
		this.IsUnlocked = IsUnlocked;
		this.DescriptionsAfter = DescriptionsAfter;
		this.AchievementID = AchievementID;
		this.Titles = Titles;
		this.DescriptionsBefore = DescriptionsBefore;
		this.ObjectStatus = ObjectStatus;
		this.DescriptionBefore = DescriptionBefore;
		this.IsHidden = IsHidden;
	}
	public string Title {get;set;}
	public string AchievementCode {get;set;}
	public string DescriptionAfter {get;set;}
	public string AchievementID {get;set;}
	public string DescriptionBefore {get;set;}
	public bool IsUnlocked {get;set;}
	public bool IsHidden {get;set;}
	public int ObjectStatus {get;set;}
	public int Value {get;set;}
	public KeyValue[] DescriptionsAfter {get;set;}
	public KeyValue[] Titles {get;set;}
	public KeyValue[] DescriptionsBefore {get;set;}
	/// <summary>
	/// Arrays print through their default ToString, which shows only the type name, so the
	/// localized entries do not appear in this output.
	/// </summary>
	public override string ToString ()
	{
		return string.Format ("[Achievement: Title={0}, AchievementCode={1}, DescriptionAfter={2}, Value={3}, IsUnlocked={4}, DescriptionsAfter={5}, AchievementID={6}, Titles={7}, DescriptionsBefore={8}, ObjectStatus={9}, DescriptionBefore={10}, IsHidden={11}]", Title, AchievementCode, DescriptionAfter, Value, IsUnlocked, DescriptionsAfter, AchievementID, Titles, DescriptionsBefore, ObjectStatus, DescriptionBefore, IsHidden);
	}
}
public class AchievementServices 
{
	#region Static stuff

	/// <summary>
	/// A reply without response.achievement_id gives the same failed result as a parse error,
	/// carrying the raw data. The success and failure constructors take their arguments in opposite
	/// orders.
	/// </summary>
	private static CreateAchievementEventArgs ToCreateAchievementEventArgs(string data)
	{
		try
		{
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			Hashtable response = decoded ["response"] as Hashtable;
			if (response.ContainsKey("achievement_id"))
			{
				return new CreateAchievementEventArgs(response ["achievement_id"].ToString(), true);
			}
			else
			{ 
				return new CreateAchievementEventArgs(false, data);
			}
		}
		catch (Exception e)
		{
			Utils.Log(e.ToString());
			return new CreateAchievementEventArgs(false, data);
		}
	}

	/// <summary>
	/// A missing or malformed response.data makes Count throw, so a single bad entry fails the
	/// whole list rather than being skipped.
	/// </summary>
	private static GetAchievementsEventArgs ToGetAchievementsEventArgs(string data)
	{
		try
		{
			Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
			Hashtable response = decoded ["response"] as Hashtable;
			ArrayList achievementList = response ["data"] as ArrayList;
			Achievement[] achievements = new Achievement[achievementList.Count];
			// Only entries whose Key equals exactly "fr" are used for the display title and
			// descriptions. Other locales stay available only in the arrays.
			string language = "fr";
			for (int index=0; index < achievementList.Count; index ++)
			{
				Hashtable achievementObject = achievementList [index] as Hashtable;
				Achievement currentAchievement = new Achievement();
				currentAchievement.AchievementCode = ServiceManager.Instance.DecodeString(achievementObject, "achievement_code");
				currentAchievement.AchievementID =  ServiceManager.Instance.DecodeString(achievementObject, "achievement_id");
				// ObjectStatus is not decoded here and stays 0 on every listed achievement.
				currentAchievement.Value = ServiceManager.Instance.DecodeInteger(achievementObject, "value");
				currentAchievement.IsUnlocked =  ServiceManager.Instance.DecodeBool(achievementObject, "achievement_has_been_unlocked_by_user");
				currentAchievement.IsHidden = ServiceManager.Instance.DecodeBool(achievementObject, "is_hidden");
				currentAchievement.DescriptionsAfter = ServiceManager.Instance.DecodeKeyValueArray(achievementObject, "description_after", "locale", "content");
				currentAchievement.Titles =  ServiceManager.Instance.DecodeKeyValueArray(achievementObject, "title", "locale", "content");
				currentAchievement.DescriptionsBefore = ServiceManager.Instance.DecodeKeyValueArray(achievementObject, "description_before", "locale", "content");
			
				
				// The loop does not stop at the first match, so if two "fr" entries exist, the
				// last one wins. If the array has entries but none is "fr", Title stays null.
				// Title becomes empty only when the array is null or empty.
				if (currentAchievement.Titles != null && currentAchievement.Titles.Length > 0)
				{
					for (int titleIndex=0;titleIndex < currentAchievement.Titles.Length; titleIndex ++)
					{
						if (currentAchievement.Titles[titleIndex].Key == language)
						{
							currentAchievement.Title =  currentAchievement.Titles[titleIndex].Value;
						}
					}
				}
				else
				{
					currentAchievement.Title  = string.Empty;
				}
				
				// Same selection rule as Title: the last "fr" match wins, null is left when
				// nothing matches, and empty is set only when the array is null or empty.
				if (currentAchievement.DescriptionsAfter != null && currentAchievement.DescriptionsAfter.Length > 0)
				{
					for (int descriptionIndex=0;descriptionIndex < currentAchievement.DescriptionsAfter.Length; descriptionIndex ++)
					{
						if (currentAchievement.DescriptionsAfter[descriptionIndex].Key == language)
						{
							currentAchievement.DescriptionAfter=  currentAchievement.DescriptionsAfter [descriptionIndex].Value;
						}
					}
				}
				else
				{
					currentAchievement.DescriptionAfter = string.Empty;
				}
				
				// Identical rule for the before-unlock text. The three loops are independent, so
				// one achievement can have a title with no description, or the reverse.
				if (currentAchievement.DescriptionsBefore != null && currentAchievement.DescriptionsBefore.Length > 0)
				{
					for (int descriptionIndex=0;descriptionIndex < currentAchievement.DescriptionsBefore.Length; descriptionIndex ++)
					{
						if (currentAchievement.DescriptionsBefore[descriptionIndex].Key == language)
						{
							currentAchievement.DescriptionBefore=  currentAchievement.DescriptionsBefore [descriptionIndex].Value;
						}
					}
				}
				else
				{
					currentAchievement.DescriptionBefore = string.Empty;
				}
				
				achievements [index] = currentAchievement;
			}
			
			return new GetAchievementsEventArgs(achievements, true);
		}
		catch (Exception e)
		{
			Utils.Log(e.Message);
			return new GetAchievementsEventArgs(data, false);
		}
	}

	#endregion
	
	#region POST_SERVICES
	#region Create
	/// <summary>
	/// value is sent as a decimal string. isHidden is lowercased because bool.ToString gives
	/// "True"/"False", so the server receives "true"/"false".
	/// </summary>
	public static void Create(CreateAchievementEventHandler onSuccess, PlayLiveEventHandler onError, string appId, string achievementCode, KeyValue[] titles, KeyValue[] descriptionsBefore, KeyValue[] descriptionsAfter, int value, bool isHidden = false)
	{
		string url = "/achievement";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("app_id", appId);
		parameters.Add("achievement_code", achievementCode);
		parameters.Add ("title", ServiceManager.Instance.CreateKeyValueArrayList(titles, "locale", "content"));
		parameters.Add("description_before", ServiceManager.Instance.CreateKeyValueArrayList( descriptionsBefore, "locale", "content"));
		parameters.Add("description_after", ServiceManager.Instance.CreateKeyValueArrayList( descriptionsAfter, "locale", "content"));
		parameters.Add("value", value.ToString());
		parameters.Add("is_hidden", isHidden.ToString().ToLower());
		ServiceManager.Instance.ProcessRequest(
			(s, e) =>
			{
                if (onSuccess != null) onSuccess(s, AchievementServices.ToCreateAchievementEventArgs(e.ToString()));
			},
			onError, url, parameters, true, "POST"
		);
	}
	#endregion

	#region Update
	/// <summary>
	/// Same payload as Create plus achievement_id, sent with PUT. The reply is parsed by the same
	/// achievement_id reader.
	/// </summary>
	public static void Update(CreateAchievementEventHandler onSuccess, PlayLiveEventHandler onError, string appId, string achievementID, string achievementCode, KeyValue[] titles, KeyValue[] descriptionsBefore, KeyValue[] descriptionsAfter, int value, bool isHidden = false)
	{
		string url = "/achievement";
		Hashtable parameters = new Hashtable(); 
		parameters.Add("app_id", appId);
		parameters.Add("achievement_id", achievementID);
		parameters.Add("achievement_code", achievementCode);
		parameters.Add ("title", ServiceManager.Instance.CreateKeyValueArrayList(titles, "locale", "content"));
		parameters.Add("description_before", ServiceManager.Instance.CreateKeyValueArrayList( descriptionsBefore, "locale", "content"));
		parameters.Add("description_after", ServiceManager.Instance.CreateKeyValueArrayList( descriptionsAfter, "locale", "content"));
		parameters.Add("value", value.ToString());
		parameters.Add("is_hidden", isHidden.ToString().ToLower());
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, AchievementServices.ToCreateAchievementEventArgs(e.ToString()));
			},
			onError, url, parameters, true, "PUT"
		);
	}
	#endregion

	#region Unlock
	/// <summary>
	/// achievementCode is placed both in the query string and in the parameters.
	/// </summary>
	public static void Unlock(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string achievementCode)
	{
		string url = "/achievement/unlock?achievement_code="+achievementCode;
		Hashtable parameters = new Hashtable();
		parameters.Add("achievement_code", achievementCode);
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			},
			onError, url, parameters, true, "POST"
		);
	}
	#endregion
	#region Lock
	/// <summary>
	/// Mirror of Unlock on the lock path, with the same double placement of achievementCode.
	/// </summary>
	public static void Lock(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string achievementCode)
	{
        string url = "/achievement/lock?achievement_code=" + achievementCode;
		Hashtable parameters = new Hashtable();
		parameters.Add("achievement_code", achievementCode);
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			},
			onError, url, parameters, true, "POST"
		);
	}
	#endregion
	
	#endregion
	
	#region DELETE_SERVICES
	
	/// <summary>
	/// The achievement is identified only by app id and code in the query string, and no parameters
	/// are sent.
	/// </summary>
	public static void DeleteAchievement(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string appId, string achievementCode)
	{
		string url = "/achievement?app_id=" + appId + "&achievement_code=" + achievementCode;
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
			},
			onError, url, null, true, "DELETE"
		);
	}
	#endregion

	#region GetAchievements
	/// <summary>
	/// The list is built for appId, and accountID decides the per-user unlocked flag read into
	/// IsUnlocked.
	/// </summary>
	public static void GetAchievements(GetAchievementsEventHandler onSuccess, PlayLiveEventHandler onError, string appId, string accountID, bool hiddenIncluded = true)
	{
		string url = "/achievement_list?app_id="+appId + "&account_id="+accountID;
		ServiceManager.Instance.ProcessRequest(
			(s,e) =>
			{
                if (onSuccess != null) onSuccess(s, AchievementServices.ToGetAchievementsEventArgs(e.ToString()));
			},
			onError, url, null, true, "GET"
		);
	}
	#endregion
}
