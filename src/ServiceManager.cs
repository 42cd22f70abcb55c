using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using Assets.Scripts.Tools;
using UnityEngine;

public class ServiceManager
{

    private static ServiceManager instance;
    private string _httpHost = null;
    private string _apiKey = null;
    private string _secretKey = null;
    private string _secretKeyAllopass = null;
    private string _contentType = null;

    public ServiceManager()
    {

    }

    /// <summary>
    /// instance unique
    /// </summary>
    public static ServiceManager Instance
    {
        get
        {
            // Created on first access; the public constructor still allows separate instances with
            // their own settings.
            if (instance == null)
            {
                instance = new ServiceManager();
            }
            return instance;
        }
    }
    /// <summary>
    /// Each getter below falls back to its default only while the field is null, so setting null
    /// restores the default and an empty string is kept.
    /// </summary>
    public string HttpHost
    {
        get
        {
            if (_httpHost == null)
            {
                _httpHost = "http://api.staging.example:80";
            }
            return _httpHost;
        }
        set
        {
            _httpHost = value;
        }
    }

    public string ApiKey
    {
        get
        {
            if (_apiKey == null)
            {
                _apiKey = "YOUR_API_KEY";
            }
            return _apiKey;
        }
        set
        {
            _apiKey = value;
        }
    }

    public string SecretKey
    {
        get
        {
            if (_secretKey == null)
            {
                _secretKey = "YOUR_SECRET_KEY";
            }
            return _secretKey;
        }
        set
        {
            _secretKey = value;
        }
    }

    public string SecretKeyAllopass
    {
        get
        {
            if (_secretKeyAllopass == null)
            {
                _secretKeyAllopass = "YOUR_ALLOPASS_SECRET_KEY";
            }
            return _secretKeyAllopass;
        }
        set
        {
            _secretKeyAllopass = value;
        }
    }

    public string ContentType
    {
        get
        {
            if (_contentType == null)
            {
                _contentType = "application/json";
            }
            return _contentType;
        }
        set
        {
            _contentType = value;
        }
    }

    /// <summary>
    /// HMAC-SHA1 of the ASCII path keyed with SecretKey, returned as 40 lowercase hex characters,
    /// e.g. bytes AB-01 become "ab01". ASCIIEncoding turns non-ASCII characters into '?' before
    /// hashing.
    /// </summary>
    public string CalculateApiSig(string fullPath)
    {
        var encoding = new ASCIIEncoding();
        var keyByte = encoding.GetBytes(SecretKey);
        var dataByte = encoding.GetBytes(fullPath);
        var encodedData = string.Empty;
        var hmacsha1 = new HMACSHA1(keyByte);
        var hash = hmacsha1.ComputeHash(dataByte);
        var bits = BitConverter.ToString(hash);
        encodedData = bits.Replace("-", string.Empty).ToLower();
        return encodedData;
    }

    public Session CurrentSession
    {
        get;
        set;
    }

    /// <summary>
    /// False for any text containing '[' and for exactly "true" or "false", case-sensitive.
    /// </summary>
    private bool IsStringToEncode(string data)
    {
        return !data.Contains("[") && !data.Equals("true") && !data.Equals("false");
    }

    /// <summary>
    /// convert a string to a byte array
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    public byte[] StringToBytesArray(string content)
    {
        var encoding = new ASCIIEncoding();
        return encoding.GetBytes(content);
    }

    /// <summary>
    /// decode a WS response whose data value is a boolean
    /// if there is an error message ans success = false, we return this message
    /// </summary>
    /// <param name="data">WS JSON response</param>
    /// <returns></returns>
    public BooleanEventArgs ToBooleanEventArgs(string data)
    {
        try
        {
            // A non-object JSON result makes dataObj null, so Count throws and the catch reports
            // failure with the raw text.
            var dataObj = MiniJSON.JsonDecode(data) as Hashtable;
            // Only an empty JSON object counts as success; any other object is a failure whose
            // message is the raw response.
            if (dataObj.Count == 0)
            {
                return new BooleanEventArgs(true, null);
            }
            return new BooleanEventArgs(false, data.ToString());
        }
		catch (Exception e)
		{
            Utils.Log(e.ToString());
            return new BooleanEventArgs(false, data);
		}
    }

    /// <summary>
    /// extract from the Hashtable data the string corresponding to the key
    /// WS response data element whose value can be converted to a string
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public string DecodeString(Hashtable data, string key)
    {
        // Absent keys and null values both give null.
        if (data[key] != null)
        {
            return Utils.DecodeFromUtf8(data[key].ToString());
        }
        return null;
    }

    /// <summary>
    /// extract from the Hashtable data the float corresponding to the key
    /// WS response data element whose value can be converted to a float
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public float DecodeFloat(Hashtable data, string key)
    {
        if (data[key] != null)
        {
            // The boxed value must be a double; any other boxed type throws InvalidCastException.
            return (float)(double) data[key];
        }
        // NaN marks a missing key; test it with float.IsNaN, since NaN never equals itself.
        return float.NaN;
    }

    /// <summary>
    /// extract from the Hashtable data the integer corresponding to the key
    /// WS response data element whose value can be converted to an integer
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public int DecodeInteger(Hashtable data, string key)
    {
        if (data[key] != null)
        {
            // The cast truncates toward zero, e.g. 3.9 gives 3 and -3.9 gives -3.
            return (int)(double) data[key];
        }
        // int.MinValue marks a missing key, so that value cannot be told apart from a real one.
        return int.MinValue;
    }

    /// <summary>
    /// extract from the Hashtable data the boolean corresponding to the key
    /// WS response data element whose value can be converted to a boolean
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool DecodeBool(Hashtable data, string key)
    {
        if (data[key] != null)
        {
            return this.DecodeBool(data[key].ToString());
        }
        return false;
    }

    /// <summary>
    /// convert into boolean the string data 
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool DecodeBool(string data)
    {
        // Substring matches, case-sensitive: "True" and "untrue" give true, "TRUE" gives false; a
        // null string throws.
        if (data.Contains("true"))
        {
            return true;
        }
        if (data.Contains("True"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// generate a key-value from the ArrayList data corresponding to the key by using the subkeys key and value
    /// WS response data element whose value is a key-value array
    /// </summary>
    /// <param name="data"></param>
    /// <param name="dataKey"></param>
    /// <param name="keyKey"></param>
    /// <param name="keyValue"></param>
    /// <returns></returns>
	public KeyValue[] DecodeKeyValueArray(Hashtable data,string dataKey, string keyKey, string keyValue)
    {
        // Null when dataKey is absent, an empty array when the list is empty.
        KeyValue[] keys = null;
        if (data[dataKey] != null)
        {
            // A value that is not an ArrayList, or an item that is not a Hashtable, ends in a
            // NullReferenceException.
            ArrayList arrayValues = data[dataKey] as ArrayList;
            keys = new KeyValue[arrayValues.Count];
            for (int i = 0; i < arrayValues.Count;i++)
            {
                Hashtable item = arrayValues[i] as Hashtable;
                string key = DecodeString(item, keyKey);
                string value = DecodeString(item, keyValue);
                keys[i] = new KeyValue(key, value);
            }
        }
        return keys;
    }

    /// <summary>
    /// generate a members array
    /// WS response data element whose value is a members array
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public Member[] DecodeMembersArray(Hashtable data, string key)
    {
        Member[] members = null;
        if (data[key] != null)
        {
            // Missing member fields become null; a missing key gives a null array.
            var dataMembers = data[key] as ArrayList;
            members = new Member[dataMembers.Count];
            for (int i = 0; i < dataMembers.Count; i++)
            {
                var memberData = dataMembers[i] as Hashtable;
                var updateTime = this.DecodeString(memberData, "update_time");
                var creationTime = this.DecodeString(memberData, "creation_time");
                var accountID = this.DecodeString(memberData, "account_id");
                var memberRole = this.DecodeString(memberData, "member_role");
                members[i] = new Member(updateTime, creationTime, accountID, memberRole);
            }
        }
        return members;
    }

    /// <summary>
    /// convert de data into a JSON string
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public string EncodeJSON(Hashtable data)
    {
        // Null input gives null; the ArrayList overload passes null straight to the encoder.
        if (data == null)
            return null;
        return MiniJSON.JsonEncode(data);
    }

    public string EncodeJSON(ArrayList data)
    {
        return MiniJSON.JsonEncode(data);
    }

    public ArrayList CreateKeyValueArrayList(KeyValue[] fields, string keyName, string valueName)
    {
        var fieldList = new ArrayList();
        for (int i = 0; i < fields.Length; i++)
        {
            var field = new Hashtable();
            // Hashtable.Add throws ArgumentException when keyName equals valueName; a null fields
            // array throws too.
            field.Add(keyName, fields[i].Key);
            field.Add(valueName, fields[i].Value);
            fieldList.Add(field);
        }
        return fieldList;
    }

    // script contenant les appels
    public WWWRequest RequestScript
    {
        get;
        set;
    }

    /// <summary>
    /// calls the Allopass webservice
    /// </summary>
    /// <param name="successCallback">called after a valid response</param>
    /// <param name="errorCallback">called when service return an error or not available</param>
    /// <param name="apiString">API to call after WS host</param>
    /// <param name="fields">POST parameters dictionary </param>
    /// <param name="baseURL">give a different calling hosr</param>
    public void ProcessRequestAllopass(System.Action<string, string, AllopassType> successCallback, System.Action errorCallback, string apiString, Hashtable fields,
        [Optional, DefaultParameterValue(null)] string baseURL, [Optional, DefaultParameterValue(AllopassType.SMS)] AllopassType allopassType)
    {
        // Null or empty baseURL falls back to the default REST root. Unlike ProcessRequest, this
        // does not check IsPingReachable.
        if (string.IsNullOrEmpty(baseURL))
            baseURL = "https://api.allopass.com/rest/";
        // RequestScript must be set before any request; the calls go straight through to it.
        RequestScript.ProcessRequestAllopass(successCallback, errorCallback, baseURL, apiString, fields, SecretKeyAllopass, allopassType);
    }

    public void ProcessRequestAllopassGET(System.Action<Dictionary<AllopassType,string>, string, string, int> successCallback, System.Action errorCallback,
    string apiString, Hashtable fields, string baseURL = null, string customData = "", string customData2 = "", List<AllopassType> allopassTypes = null)
    {
        if (string.IsNullOrEmpty(baseURL))
            baseURL = "https://api.allopass.com/rest/";

        RequestScript.ProcessRequestAllopassGET(successCallback, errorCallback, baseURL, apiString, fields, SecretKeyAllopass, customData, customData2, allopassTypes);
    }

    /// <summary>
    /// calls the V2 backend webservice
    /// </summary>
    /// <param name="onSuccess">called after a valid response</param>
    /// <param name="onError">called when service return an error or not available</param>
    /// <param name="_apiString">API to call after WS host</param>
    /// <param name="fields">POST parameters dictionary </param>
    /// <param name="requireAuthentication"></param>
    /// <param name="requestMethod">POST or GET</param>
    /// <param name="httpHost">gift a different calling hosr</param>
    public void ProcessRequest(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string _apiString, Hashtable fields,
        bool requireAuthentication = false, string requestMethod = "POST", string httpHost = null)
    {
        // IsPingReachable stays false until a ping succeeds, so before StartPinging has run every
        // request goes to onError; with a null onError the request is dropped silently.
        if (IsPingReachable)
        {
            this.RequestScript.ProcessRequest(onSuccess, onError, _apiString, fields, requireAuthentication, requestMethod, httpHost);
        }
        else if (onError != null)
        {
            onError(null, new PlayLiveEventArgs("No internet access", null));
        }
    }

    /// <summary>
    /// ArrayList version
    /// calls the V2 backend webservice
    /// </summary>
    /// <param name="onSuccess">called after a valid response</param>
    /// <param name="onError">called when service return an error or not available</param>
    /// <param name="_apiString">API to call after WS host</param>
    /// <param name="fields">POST parameters dictionary </param>
    /// <param name="requireAuthentication"></param>
    /// <param name="requestMethod">POST or GET</param>
    /// <param name="httpHost">gift a different calling hosr</param>
    public void ProcessRequestArray(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string _apiString, ArrayList fields,
        bool requireAuthentication = false, string requestMethod = "POST", string httpHost = null)
    {
        if (IsPingReachable)
        {
            this.RequestScript.ProcessRequest(onSuccess, onError, _apiString, fields, requireAuthentication, requestMethod, httpHost);
        }
        else if (onError != null)
        {
            onError(null, new PlayLiveEventArgs("No internet access", null));
        }
    }

    /// <summary>
    /// send a generic GET request
    /// </summary>
    /// <param name="url">URL of the resource to load</param>
    /// <param name="callback">callback called after completion</param>
    public void ProcessRequest(string url, System.Action<bool> callback)
    {
        Utils.Log("Process Request URL = " + url);
        // The coroutine runs on RequestScript, so that component must be set and active.
        RequestScript.StartCoroutine(SendRequest(url,callback));
    }

    /// <summary>
    /// coroutine that sends the request
    /// </summary>
    /// <param name="url">URL of the resource to load</param>
    /// <param name="callback">callback called after completion</param>
    private static IEnumerator SendRequest(string url,System.Action<bool> callback)
    {
        // Start a download of the given URL
        var call = new WWW(url);
        yield return call;
        // Any WWW error gives false, everything else true; the response body is not passed on.
        if (call.error != null)
        {
            if (callback != null)
                callback(false);
        }
        else
        {
            if (callback != null)
                callback(true);
        }
        call.Dispose();
    }

    #region Ping

    /// <summary>
    /// Starts the coroutine that pings the host to detect network access 
    /// </summary>
    public void StartPinging(MonoBehaviour host)
    {
        // Each call starts another loop that shares the same ping state, so call it once.
        host.StartCoroutine(PingConnection());
    }

    /// <summary>
    /// Allows to trigger a callback when network is available
    /// </summary>
    public void SubscribeToPingEvent(System.Action action)
    {
        // Handlers are never removed here, so each one runs after every later successful ping.
        pingEvent += action;
    }

    /// <summary>
    /// Returns true if host of ServiceManager is reachable 
    /// </summary>
    /// <value>true if the host is reachable</value>
    public bool IsPingReachable
    {
        get;
        private set;
    }

    /// <summary>
    /// Ping lost duration (sec)
    /// </summary>
    /// <value>Seconds lost</value>
    public float PingLostFor
    {
        get;
        private set;
    }

    private bool lastPingWasLost = false;
    private event System.Action pingEvent;

    private IEnumerator PingConnection()
    {
        // maxTime is the per-ping timeout in seconds.
        var timeTaken = 0f;
        var maxTime = 3f;

        while (true)
        {
            var testPing = new Ping("8.8.8.8");

            timeTaken = 0f;

            // A finished ping with a negative time counts as unanswered, so the loop keeps waiting
            // until the timeout rather than treating it as a reply.
            while (!testPing.isDone || testPing.time < 0)
            {
                // PingLostFor grows only after a lost ping or while unreachable; IsPingReachable
                // starts false, so it also counts until the first reply.
                if (lastPingWasLost || !IsPingReachable)
                {
                    // Time.deltaTime is scaled by Time.timeScale, so the timing follows game time.
                    PingLostFor += Time.deltaTime;
                }

                timeTaken += Time.deltaTime;


                // The first timeout only marks the ping as lost and keeps IsPingReachable
                // unchanged; only a second consecutive timeout marks the host unreachable.
                if (timeTaken > maxTime)
                {
                    if (lastPingWasLost)
                    {
                        Debug.Log("PING FAILED - no return, we are all doomed");
                        IsPingReachable = false;
                    }
                    else
                    {
                        Debug.Log("PING FAILED - giving another chance");

                        lastPingWasLost = true;
                        // Starts the lost duration at the 3 s already waited, because that time
                        // was not counted while the host was still reachable.
                        PingLostFor = maxTime;
                    }
                    break;
                }

                yield return null;
            }

            // Only a reply within maxTime gets here, because the timeout path leaves timeTaken
            // above maxTime.
            if (timeTaken <= maxTime)
            {
                lastPingWasLost = false;
                IsPingReachable = true;
                PingLostFor = 0;

                // Subscribers run after every successful ping, roughly every 3 s plus the ping
                // time, not only when the connection comes back.
                if (pingEvent != null)
                    pingEvent();

                // send url launch
                if (RequestScript != null)
                    RequestScript.SendLaunchURL();
            }

            // The pause between pings is fixed at 3 s, separate from the timeout.
            yield return new WaitForSeconds(3);
        }
    }

    #endregion Ping
}
