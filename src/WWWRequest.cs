using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

/// <summary>
/// WWW Request interface using <c>WWW</c> objects. For use with Unity 3D.
/// </summary>
public class WWWRequest : MonoBehaviour
{
	/* =================  FIELDS  ================= */
	#region FIELDS

	/// <summary>
	/// The request headers.
	/// </summary>
	private Hashtable headers = new Hashtable();
    public static bool IsLaunchURLSent = false;
	#endregion
	/* =============  UNITY FUNCTIONS  ============== */
	#region UNITY FUNCTIONS
	
	// Use this for initialization
	void Start()
    {
	}
	#endregion
	/* =============  PUBLIC FUNCTIONS  ============== */
	#region PUBLIC FUNCTIONS
	/// <summary>
	/// Represents a service request.
	/// </summary>
	/// <param name="onSuccess">On success.</param>
	/// <param name="onError">On error.</param>
	/// <param name="_apiString">API string.</param>
	/// <param name="fields">Fields.</param>
	public void ProcessRequest(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string _apiString, ICollection fields, bool requireAuthentication = false, string requestMethod = "POST", string httpHost = null)
    {
		string httpParams = string.Empty;
        if (httpHost == null)
        {
            httpHost = ServiceManager.Instance.HttpHost;
        }
        string url = httpHost+ _apiString + httpParams;
		
		string json = "{}";
		byte[] jsonEncoded = null;
		if(fields != null)
		{
			if(fields is Hashtable)
			{
				json = ServiceManager.Instance.EncodeJSON(fields as Hashtable);
			}
			else if(fields is ArrayList)
			{
				json = ServiceManager.Instance.EncodeJSON(fields as ArrayList);
			}
		}
		jsonEncoded = ServiceManager.Instance.StringToBytesArray(json);
		
        //Setup header parameters for the HTTP query:
        headers.Clear();
        headers["Content-Type"] = ServiceManager.Instance.ContentType;
        headers["X-API-Key"] = ServiceManager.Instance.ApiKey;
		headers["X-API-Sig"] = ServiceManager.Instance.CalculateApiSig(_apiString + json);
		if(requestMethod != "POST")
		{
			headers["X-HTTP-Method-Override"] = requestMethod;
		}
		if(requireAuthentication && ServiceManager.Instance.CurrentSession != null)
		{
			headers["X-Authentication"] = ServiceManager.Instance.CurrentSession.SessionID;
		}
		headers["X-REST-Compliance"] = "false";
		
		#if UNITY_EDITOR || DEBUG
		string debugHeaders = "HEADERS:\n";
		foreach(DictionaryEntry entry in headers)
		{
			object headerValue = entry.Key.ToString() == "X-Authentication" ? "***" : entry.Value;
			debugHeaders = debugHeaders + entry.Key + " : " + headerValue + "\n";
		}
		Debug.LogError("PLAYLIVE SERVICE TO: URL: " + url + "\n" + debugHeaders + "\nJSON: " + json + "\n");
		Debug.Log(StackTraceUtility.ExtractStackTrace());
		#endif
		StartCoroutine(FinishRequest(onSuccess, onError, url, jsonEncoded, headers));
    }
	
	System.Collections.IEnumerator  FinishRequest (PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string url, byte[] rawData, Hashtable headers) 
	{
        WWW www = new WWW(url, rawData, headers);
		yield return www;
        Debug.LogError("!!!!! WWW REQUEST: " + www.text);
        if (www.error == null) 
		{
			if(onSuccess != null)
			{
				Hashtable responseHashtable = MiniJSON.JsonDecode(www.text) as Hashtable;
				bool isResponseCodeAvailable = responseHashtable["code"] != null ? true : false;
				int responseCode = ServiceManager.Instance.DecodeInteger(responseHashtable, "code");
				if (responseCode != 200 && isResponseCodeAvailable) 
				{
					if (responseCode == 405) 
					{
						string error = ServiceManager.Instance.DecodeString(responseHashtable["response"] as Hashtable, "error");
						if (error.ToLower ().Contains ("sessionexpiredexception")) 
						{
							PopupManager.Instance.GetPopup<InformPopup>().FillUp(Helpers.LocalizePattern("IDS_TXT_POPUP_SESSION_LOST_TITLE"), Helpers.LocalizePattern("IDS_TXT_POPUP_SESSION_LOST_DESC"), Helpers.LocalizePattern("IDS_BTN_POPUP_SESSION_LOST_OK"), string.Empty);
							PopupManager.Instance.ShowPopup<InformPopup>(()=>
							{
                            ScreenFlowManager.LoadLevel("Initialiser",false);
							});
						} 
						else 
						{
							if (onError != null)
								onError (this, new PlayLiveEventArgs (www.text, new Exception (www.error)));
						}
					} 
					else 
					{
						Debug.LogWarning ("RESPONSE = " + www.text + " url : "+www.url);
						foreach (DictionaryEntry entry in responseHashtable) 
						{
							Debug.LogWarning (entry.Key + " " + entry.Value);
						}
                        if (onError != null)
                            onError(this, new PlayLiveEventArgs(www.text, new Exception(www.error)));
					}

				} 
				else 
				{
					onSuccess (this, new PlayLiveEventArgs(www.text, new Exception(www.error)));
				}
			}
        }
		else
		{
            Debug.LogError("response error: " + www.error);
            if (onError != null)
            {
                onError(this, new PlayLiveEventArgs(www.error, new Exception(www.error)));
            }
        }
	}
	
	/// <summary>
	/// Represents a GET service request through Allopass.
	/// </summary>
	/// <param name="successCallback">On success.</param>
	/// <param name="errorCallback">On error.</param>
	/// <param name="apiString">API string.</param>
	/// <param name="fields">Fields.</param>
	/// <param name="secretKey">Secret API key.</param>
	public void ProcessRequestAllopassGET(Action<Dictionary<AllopassType, string>, string, string, int> successCallback, Action errorCallback, string baseURL, string apiString, Hashtable fields, string secretKey, string customData, string customData2, List<AllopassType> allopassTypes)
	{
		//Do not touch!!!! Allopass authentication
		DateTime curDate = DateTime.Now;
		string timeStamp = curDate.ToFileTimeUtc().ToString();
		string allopassApiKey = "YOUR_ALLOPASS_API_KEY";
		fields.Add("api_ts", timeStamp);
		fields.Add("api_key", allopassApiKey);
		fields.Add("format", "json");

		string strToBeHashed = string.Empty;
		List<string> strHashList = new List<string>();
		foreach(DictionaryEntry entry in fields)
		{
			strHashList.Add(entry.Key.ToString() + entry.Value.ToString());
		}
		strHashList.Sort();
		foreach(string s in strHashList)
		{
			strToBeHashed += s;
		}
		strToBeHashed += secretKey;
		
		ASCIIEncoding encoding = new ASCIIEncoding();
		byte[] bytes = encoding.GetBytes(strToBeHashed);
		
		// hash bytes
		SHA1 sha = new SHA1CryptoServiceProvider();
		byte[] hash = sha.ComputeHash(bytes);
		string apiSig = BitConverter.ToString(hash);
		apiSig = apiSig.Replace("-", string.Empty).ToLower();
		fields.Add("api_sig", apiSig);
		//Do not touch!!!! Allopass authentication
		
		string url = baseURL + apiString + "?";
		foreach(DictionaryEntry entry in fields)
		{
			url += entry.Key + "=" + entry.Value + "&";
		}
		url = url.Substring(0,url.Length-1);
		
		bool isDiscreteMode = apiString.Contains("discrete");

		StartCoroutine(FinishRequestAllopassGET(successCallback, errorCallback, url, customData, customData2, allopassTypes, isDiscreteMode));
	}
	
	/// <summary>
	/// Represents a POST service request through Allopass.
	/// </summary>
	/// <param name="successCallback">On success.</param>
	/// <param name="errorCallback">On error.</param>
	/// <param name="apiString">API string.</param>
	/// <param name="fields">Fields.</param>
	/// <param name="secretKey">Secret API key.</param>
	public void ProcessRequestAllopass(Action<string, string, AllopassType> successCallback, Action errorCallback, string baseURL, string apiString, Hashtable fields, string secretKey, AllopassType allopassType = AllopassType.SMS)
	{	
		//Do not touch!!!! Allopass authentication
		DateTime curDate = DateTime.Now;
		string timeStamp = curDate.ToFileTimeUtc().ToString();
		string allopassApiKey = "YOUR_ALLOPASS_API_KEY";
		fields.Add("api_ts", timeStamp);
		fields.Add("api_key", allopassApiKey);

		string strToBeHashed = string.Empty;
		List<string> strHashList = new List<string>();
		foreach(DictionaryEntry entry in fields)
		{
			strHashList.Add(entry.Key.ToString() + entry.Value.ToString());
		}
		strHashList.Sort();
		foreach(string s in strHashList)
		{
			strToBeHashed += s;
		}
		strToBeHashed += secretKey;

		ASCIIEncoding encoding = new ASCIIEncoding();
		byte[] bytes = encoding.GetBytes(strToBeHashed);

		// hash bytes
		SHA1 sha = new SHA1CryptoServiceProvider();
		byte[] hash = sha.ComputeHash(bytes);
		string apiSig = BitConverter.ToString(hash);
		apiSig = apiSig.Replace("-", string.Empty).ToLower();
		fields.Add("api_sig", apiSig);
		//Do not touch!!!! Allopass authentication

		string url = baseURL + apiString + "?format=json";

		StartCoroutine(FinishRequestAllopass(successCallback, errorCallback, url, fields, allopassType));
	}
	
	System.Collections.IEnumerator FinishRequestAllopassGET (Action<Dictionary<AllopassType, string>, string, string, int> successCallback, Action errorCallback, string url, string customData, string customData2, List<AllopassType> allopassTypes, bool isDiscrete)
	{
        WWW www = new WWW(url);
		yield return www;

		if (www.error == null) 
		{
			if(successCallback != null)
			{
				Hashtable responseHashtable = MiniJSON.JsonDecode(www.text) as Hashtable;
				var response = responseHashtable["response"] as Hashtable;
				Dictionary<AllopassType, string> _pricepointsFound = new Dictionary<AllopassType, string> ();

				if (response.ContainsKey ("markets") && !(response["markets"] is string)) 
				{
					Hashtable markets = response ["markets"] as Hashtable;
					if (markets ["market"] is Hashtable)
					{
						Hashtable market = markets ["market"] as Hashtable;
						string _countryCode = ServiceManager.Instance.DecodeString (market ["@attributes"] as Hashtable, "country_code");
						if(_countryCode == "FR")
						{
							Hashtable pricepoint = market ["pricepoint"] as Hashtable;
							AllopassType _pricepointAllopassType = GameGlobals.StringToAllopassType(ServiceManager.Instance.DecodeString (pricepoint ["@attributes"] as Hashtable, "type"));
							_pricepointsFound.Add (_pricepointAllopassType, ServiceManager.Instance.DecodeString (pricepoint ["@attributes"] as Hashtable, "id"));
							successCallback(_pricepointsFound, customData, customData2, int.Parse(customData2));
						}
						else
						{
							Debug.LogError ("Pricepoint not found!");
							if(errorCallback != null)
							{
								errorCallback();
							}
						}
					} 
					else 
					{
						ArrayList market = markets ["market"] as ArrayList;

						for (int i=0; i<market.Count; i++) 
						{
							string _countryCode = ServiceManager.Instance.DecodeString ((market[i] as Hashtable) ["@attributes"] as Hashtable, "country_code");
							if (_countryCode == "FR")
							{
								ArrayList pricepoint = (market [i] as Hashtable) ["pricepoint"] as ArrayList;
								for (int j=0; j<pricepoint.Count; j++)
                                {
									AllopassType _pricepointAllopassType = GameGlobals.StringToAllopassType(ServiceManager.Instance.DecodeString ((pricepoint[j] as Hashtable) ["@attributes"] as Hashtable, "type"));
									_pricepointsFound.Add (_pricepointAllopassType, ServiceManager.Instance.DecodeString ((pricepoint[j] as Hashtable) ["@attributes"] as Hashtable, "id"));
                                }
							}
						}

						successCallback(_pricepointsFound, customData, customData2, int.Parse(customData2));
					}

				} 
				else 
				{
					Debug.LogError ("Pricepoint not found!");
					if(errorCallback != null)
					{
						errorCallback();
					}
				}
			}
        }
		else
		{
			Debug.Log("Allopass response error: " + www.error + " url = " + www.url);
			if(errorCallback != null)
			{
				errorCallback();
			}
        }
	}
	
	System.Collections.IEnumerator FinishRequestAllopass (Action<string, string, AllopassType> successCallback, Action errorCallback, string url, Hashtable fields, AllopassType allopassType = AllopassType.SMS)
	{
		WWWForm _formData = new WWWForm ();
		foreach (DictionaryEntry vv in fields) {
			_formData.AddField(vv.Key.ToString(), vv.Value.ToString());
		}

        WWW www = new WWW(url, _formData);

        yield return www;

		if (www.error == null) 
		{
			if(successCallback != null)
			{
				Hashtable responseHashtable = MiniJSON.JsonDecode(www.text) as Hashtable;
				var response = responseHashtable["response"] as Hashtable;
				Hashtable price = response["price"] as Hashtable;
				string _realPrice = ServiceManager.Instance.DecodeString(price["@attributes"] as Hashtable, "amount") 
					+ " " + ServiceManager.Instance.DecodeString(price["@attributes"] as Hashtable, "currency");
				string _buyURL = ServiceManager.Instance.DecodeString (response, "buy_url");

				successCallback(_realPrice, _buyURL, allopassType);
			}
        }
		else
		{
			Debug.Log("Allopass response error: " + www.error + " url = " + www.url);
			if(errorCallback != null)
			{
				errorCallback();
			}
        }
	}

    #region LaunchURLSend
    public void SendLaunchURL()
    {
        if (!IsLaunchURLSent && ServiceManager.Instance.IsPingReachable)
        {
            IsLaunchURLSent = true;
            SendAndroidLaunchURL();
        }
    }

    void SendAndroidLaunchURL()
    {
        StartCoroutine(SimpleRequest("http://launch.example/application/android"));
    }

    System.Collections.IEnumerator SimpleRequest(string url)
    {
        Hashtable headers = new Hashtable();
        headers.Add("Content-type", "TEXT/XML");

        WWW www = new WWW(url, null, headers);

        yield return www;
    }
    #endregion
    #endregion
}
