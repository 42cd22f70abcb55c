/*
 * Singleton Unity component that sits between the game screens and the backend. Each request goes
 * through ServiceManager or one of the *Services helpers; the JSON reply is decoded with MiniJSON,
 * mostly from its "response" key, and handed back as typed entities through optional callbacks.
 * Login state is shared through the static ConnectionState and PlayerPrefs keys that hold the
 * provider token, the user id and the guest credentials. Every frame, Update calls
 * MonitorConnection, which switches that state as ping reachability changes; when it goes online
 * it runs HandleReconnectToGame, then a login, then ReconnectProfile. Tournament round calls
 * depend on CurrentlyRunningTournamentProgress, which must first be filled by StartTournament or
 * one of the progress calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.Tools;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Each request method builds its success and failure handlers as closures and passes them to one
/// service call. Caller callbacks are null-checked, and many failures are reported through the same
/// callback with null, false or -1 rather than a separate error path.
/// </summary>
public class NetworkManager : MonoBehaviour
{
	/***********************************************
	 * NETWORK_MANAGER INTERNAL VARIABLE
	 * ********************************************/

	private static NetworkManager _instance;
	
	public static NetworkManager Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// NotConnected is the start value. Connected is set by a successful GetProfileData and by
	/// MonitorConnection. Fail is set only when registration or login fails.
	/// </summary>
	public enum NetworkManagerState
	{
		NotConnected,
		Connected,
		Fail,
	}

	/// <summary>
	/// Values produced by StringToPackType from backend file names. Unknown marks a name with no
	/// mapping, and GetPacksInformations drops those entries.
	/// </summary>
	public enum PackType
	{
		Classic_Easy,
		Classic_Normal,
		Classic_Hard,
		Classic_Scud,
		Tournament_Bonus,
		Empty_Easy,
		Empty_Normal,
		Empty_Hard,
		Picture_Easy,
		Picture_Normal,
		Picture_Hard,
		Intruder_Easy,
		Intruder_Normal,
		Intruder_Hard,
		PicturesList,
		AvatarsList,
		OpponentEasy1Avatar,
		OpponentEasy2Avatar,
		OpponentEasy3Avatar,
		OpponentNormal1Avatar,
		OpponentNormal2Avatar,
		OpponentNormal3Avatar,
		OpponentHard1Avatar,
		OpponentHard2Avatar,
		OpponentHard3Avatar,

		Unknown
	}

	/// <summary>
	/// Gates the reward-sync timer in Update. It is written only by the IsReadyToSendRewardRequest
	/// getter.
	/// </summary>
	private bool _shouldUpdateRewards;
	/// <summary>
	/// Both values are in seconds; BaseInitialization starts the timer at 0 with a maximum of 1.0.
	/// </summary>
	private float _sendUpdateTokensExpTimer, _sendUpdateTokensExpMaxTimer;

	/// <summary>
	/// Follows ServiceManager ping reachability through the subscription made in
	/// BaseInitialization. A pause forces it to false, so MonitorConnection cannot go online until
	/// a new ping event sets it again.
	/// </summary>
	public bool PingState = false;
	
	/// <summary>
	/// One-shot flag read on pause. When set, it is cleared, and a bonus-round local notification
	/// may be scheduled, which sets it again.
	/// </summary>
	public bool SendNotificationIfGameIsPaused;

	/// <summary>
	/// While true, Update does not advance the reward timer, so no AddExp(0) sync is sent.
	/// </summary>
	public bool IsFirstLaunchFromInitialiser;

	/// <summary>
	/// Exact, case-sensitive match on backend file names. The "Image…" names map to the Picture_
	/// values and the "OpponentX" names map to the …Avatar values. Any other string, null included,
	/// falls through to Unknown.
	/// </summary>
	public PackType StringToPackType(string _value)
	{
		switch (_value)
		{
			case "ClassicEasyPack":
				return PackType.Classic_Easy;
			case "ClassicNormalPack":
				return PackType.Classic_Normal;
			case "ClassicHardPack":
				return PackType.Classic_Hard;
			case "ClassicScudPack":
				return PackType.Classic_Scud;
			case "ClassicTournamentBonusPack":
				return PackType.Tournament_Bonus;
			case "EmptyEasyPack":
				return PackType.Empty_Easy;
			case "EmptyNormalPack":
				return PackType.Empty_Normal;
			case "EmptyHardPack" :
				return PackType.Empty_Hard;
			case "ImageEasyPack" :
				return PackType.Picture_Easy;
			case "ImageNormalPack" :
				return PackType.Picture_Normal;
			case "ImageHardPack" :
				return PackType.Picture_Hard;
			case "IntruderEasyPack":
				return PackType.Intruder_Easy;
			case "IntruderNormalPack":
				return PackType.Intruder_Normal;
			case "IntruderHardPack":
				return PackType.Intruder_Hard;
			case "PicturesList":
				return PackType.PicturesList;
			case "AvatarsList":
				return PackType.AvatarsList;
			case "OpponentEasy1":
				return PackType.OpponentEasy1Avatar;
			case "OpponentEasy2":
				return PackType.OpponentEasy2Avatar;
			case "OpponentEasy3":
				return PackType.OpponentEasy3Avatar;
			case "OpponentNormal1":
				return PackType.OpponentNormal1Avatar;
			case "OpponentNormal2":
				return PackType.OpponentNormal2Avatar;
			case "OpponentNormal3":
				return PackType.OpponentNormal3Avatar;
			case "OpponentHard1":
				return PackType.OpponentHard1Avatar;
			case "OpponentHard2":
				return PackType.OpponentHard2Avatar;
			case "OpponentHard3":
				return PackType.OpponentHard3Avatar;
		}

		return PackType.Unknown;
	}

	/// <summary>
	/// The Easy variants set no difficulty and the Classic variants set no type, so those fields
	/// keep QuestionDescriptor's defaults. Tournament_Bonus is the only case that sets type
	/// Tournament.
	/// </summary>
	public QuestionDescriptor PackTypeToDescriptor(PackType _packType)
	{
		switch (_packType)
		{
			case PackType.Classic_Easy :
				{
					return new QuestionDescriptor {};
				}
			case PackType.Classic_Normal :
				{
					return new QuestionDescriptor {difficulty = Difficulty.Normal};
				}
			case PackType.Classic_Hard :
				{
					return new QuestionDescriptor {difficulty = Difficulty.Hard};
				}
			case PackType.Classic_Scud :
				{
					return new QuestionDescriptor {difficulty = Difficulty.Scud};
				}
			case PackType.Tournament_Bonus :
				{
					return new QuestionDescriptor {type = GameplayType.Tournament, difficulty = Difficulty.Scud};
				}
			case PackType.Empty_Easy :
				{
					return new QuestionDescriptor {type = GameplayType.Empty};
				}
			case PackType.Empty_Normal :
				{
					return new QuestionDescriptor {type = GameplayType.Empty, difficulty = Difficulty.Normal};
				}
			case PackType.Empty_Hard :
				{
					return new QuestionDescriptor {type = GameplayType.Empty, difficulty = Difficulty.Hard};
				}
			case PackType.Picture_Easy :
				{
					return new QuestionDescriptor {type = GameplayType.Picture};
				}
			case PackType.Picture_Normal :
				{
					return new QuestionDescriptor {type = GameplayType.Picture, difficulty = Difficulty.Normal};
				}
			case PackType.Picture_Hard :
				{
					return new QuestionDescriptor {type = GameplayType.Picture, difficulty = Difficulty.Hard};
				}
			case PackType.Intruder_Easy :
				{
					return new QuestionDescriptor {type = GameplayType.Intruder};
				}
			case PackType.Intruder_Normal :
				{
					return new QuestionDescriptor {type = GameplayType.Intruder, difficulty = Difficulty.Normal};
				}
			case PackType.Intruder_Hard :
				{
					return new QuestionDescriptor {type = GameplayType.Intruder, difficulty = Difficulty.Hard};
				}
		}

		// List packs, avatar packs and Unknown all arrive here and get a Normal-difficulty
		// descriptor with the default type.
		return new QuestionDescriptor {difficulty = Difficulty.Normal};
	}

	/// <summary>
	/// Static, so the state is shared by every NetworkManager component rather than held by the
	/// singleton instance.
	/// </summary>
	private static NetworkManagerState _connectionState = NetworkManagerState.NotConnected;

	public static NetworkManagerState ConnectionState {
		get {
			return _connectionState;
		}
		set {
			_connectionState = value;

		}
	}

	public bool IsConnectedToPlaylive {
		get {
			return ConnectionState == NetworkManagerState.Connected;
		}
	}

	/// <summary>
	/// True when PlayerPrefs holds a non-empty provider token. LoginToEvmeRia and
	/// RefreshEvmeRiaAccessToken write it; logout and token expiry clear it.
	/// </summary>
	public bool HaveEvmeRiaToken {
		get {
			return !string.IsNullOrEmpty(PlayerPrefs.GetString("evmeria_access_token", string.Empty));
		}
	}

	/// <summary>
	/// Requires both the Connected state and a reachable ping. GetCymeroMobileAd uses it to skip ad
	/// requests when offline.
	/// </summary>
	public bool IsOnline {
		get {
			return Instance.IsConnectedToPlaylive && ServiceManager.Instance.IsPingReachable;
		}
	}

	public bool IsConnectedToEvmeRia {
		get {
			return Instance.IsConnectedToPlaylive && HaveEvmeRiaToken;
		}
	}

	/// <summary>
	/// Reading this getter has a side effect. While the timer is below its maximum, it sets
	/// _shouldUpdateRewards, and that makes Update start advancing the timer.
	/// </summary>
	public bool IsReadyToSendRewardRequest {
		get {
			// Example with a maximum of 1.0: the first read, at timer 0, sets the flag and returns
			// false. About one second of frames later, Update reaches 1.0, calls AddExp(0) and
			// resets the timer to 0.
			_shouldUpdateRewards = _sendUpdateTokensExpTimer < _sendUpdateTokensExpMaxTimer;
			// True only when the state is Connected, the ping is reachable and the timer has
			// reached its maximum.
			return ConnectionState == NetworkManagerState.Connected && ServiceManager.Instance.IsPingReachable 
				&& _sendUpdateTokensExpTimer >= _sendUpdateTokensExpMaxTimer;
		}
	}

	/***********************************************
	 * UNITY FUNCTIONS
	 * ********************************************/
	private void Awake()
	{
		// Any later instance returns here without running BaseInitialization, so every Instance
		// call keeps reaching the first one.
		if (_instance != null)
		{
			return;
		}

		_instance = this;
		_instance.BaseInitialization();
	}

	/// <summary>
	/// Must run before any request. It sets the HTTP script, keys and host on ServiceManager, then
	/// seeds the reward timer, the ping subscription, the pack dictionary and notifications.
	/// </summary>
	public void BaseInitialization()
	{
		// Keeps a request script that is already assigned. Otherwise it looks up a WWWRequest
		// component on this same GameObject by type name, which gives null if none is attached.
		if (ServiceManager.Instance.RequestScript == null)
		{
			ServiceManager.Instance.RequestScript = GetComponent("WWWRequest") as WWWRequest;
		}
		//ApiKey for PlayLive action
		ServiceManager.Instance.ApiKey = "YOUR_API_KEY";
		//SecretKey for PlayLive action
		ServiceManager.Instance.SecretKey = "YOUR_SECRET_KEY";
		//Set Http address for request
		ServiceManager.Instance.HttpHost = "https://quiz-backend.example";

		// The reward timer starts at 0 with a one-second period and stays idle until
		// IsReadyToSendRewardRequest is read.
		_sendUpdateTokensExpTimer = 0;
		_sendUpdateTokensExpMaxTimer = 1.0f;
		_shouldUpdateRewards = false;

		// Copies each ping result into PingState; MonitorConnection needs PingState true before it
		// switches online.
		ServiceManager.Instance.SubscribeToPingEvent(delegate {
				PingState = ServiceManager.Instance.IsPingReachable;
			}	
		);

		PacksInfoDictionary = new Dictionary<PackType, PackInfoEntity>();

		// Notification setup runs after the network settings, with remote pushes enabled, so both
		// are in place before the first Update.
		NotificationManager.Instance.SetupNeolaneSDK();
		NotificationManager.Instance.SetRemotePushesEnabled(true);
	}

	/// <summary>
	/// Requests file info for the pictures package path and turns every entry into a PackInfoEntity
	/// without filtering by name. The reply must carry a "response" array.
	/// </summary>
	public void GetPicturesPackInformations(Action<List<PackInfoEntity>> successCallback, Action failCallback)
	{
		string _strCommand = "/filestorage/fileinfo/get" + "?package=" + GameGlobals.PicturesURLCorePath;

		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("GET PICTURES FILES INFOS = " + e.Message);
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			ArrayList _fileInfos = _response["response"] as ArrayList;
			List<PackInfoEntity> _packsInfos = new List<PackInfoEntity>();
			for (int i = 0; i < _fileInfos.Count; i++)
			{
				PackInfoEntity _packInfo = PackInfoEntity.CreatePackInfoEntity(_fileInfos[i] as Hashtable);
				_packsInfos.Add(_packInfo);
			}

			if(successCallback != null)
				successCallback(_packsInfos);
		}, delegate(object sender, PlayLiveEventArgs e) {
			if(failCallback != null)
				failCallback();
		}, _strCommand, null, true, "GET", null);
	}

	/// <summary>
	/// Same endpoint with no package filter. Entries whose Name maps to Unknown are dropped. Each
	/// remaining pack type can appear only once, because Dictionary.Add rejects a repeated key.
	/// </summary>
	public void GetPacksInformations(Action<Dictionary<PackType, PackInfoEntity>> successCallback, Action failCallback)
	{
		string _strCommand = "/filestorage/fileinfo/get";

		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("GET FILE INFOS = " + e.Message);
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			ArrayList _fileInfos = _response["response"] as ArrayList;
			Dictionary<PackType, PackInfoEntity> _packsInfos = new Dictionary<PackType, PackInfoEntity>();
			for (int i = 0; i < _fileInfos.Count; i++)
			{
				PackInfoEntity _packInfo = PackInfoEntity.CreatePackInfoEntity(_fileInfos[i] as Hashtable);
                Debug.Log(_packInfo.Name);
				PackType _packType = StringToPackType(_packInfo.Name);
				if (_packType != PackType.Unknown)
				{
					_packsInfos.Add(_packType, _packInfo);
				}
			}

			if(successCallback != null)
				successCallback(_packsInfos);
		}, delegate(object sender, PlayLiveEventArgs e) {
			if(failCallback != null)
				failCallback();
		}, _strCommand, null, true, "GET", null);
	}

	/// <summary>
	/// Registers a "standard" account. With chainRequests (the default), a successful registration
	/// logs in right away with the same email and password, after the caller's callback has run.
	/// </summary>
	public void RegisterGuest(string name, string email, string password, string gender = "male", 
		bool chainRequests = true, BooleanEventHandler successCallback = null, PlayLiveEventHandler failCallback = null)
	{
		BooleanEventHandler _successHandler = delegate(object sender, BooleanEventArgs e) {
			if(successCallback != null)
				successCallback(sender, e);
			
			if(chainRequests)
				this.LoginAsGuest(email, password, true);
        };
        
		// A registration failure sets the state to Fail before the caller's failure callback runs.
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			ConnectionState = NetworkManagerState.Fail;
			if(failCallback != null)
				failCallback(sender, e);
		};

		AccountServices.Register(_successHandler, _failHandler, name, email, password, "standard", gender);
	}

	/// <summary>
	/// Success only logs the account id and forwards the session event; the Connected state comes
	/// later, from GetProfileData. A failure sets the state to Fail first.
	/// </summary>
	public void LoginAsGuest(string emailAddress, string password, bool chainRequests = true, 
		SessionEventHandler successCallback = null, PlayLiveEventHandler failCallback = null)
	{
        SessionEventHandler _successHandler = delegate(object sender, SessionEventArgs e) {
			Utils.Log("AccountID = " + e.AccountID);
			if (successCallback != null)
				successCallback(sender, e);
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			ConnectionState = NetworkManagerState.Fail;
			if (failCallback != null)
				failCallback(sender, e);
		};

		AccountServices.Login(_successHandler, _failHandler, emailAddress, password);
	}

	/// <summary>
	/// Marks one message read by its account message id. No failure handler is passed, so the
	/// callback runs only on success.
	/// </summary>
	public void ReadMessage(string messageID, Action callback = null)
	{
		string _strCommand = "/message/read";

		Hashtable _params = new Hashtable();
		_params.Add("account_message_id", messageID);

		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log(e.Message);
			
			if (callback != null)
				callback();
		}, null, _strCommand, _params, true, "POST", null);
	}

	/// <summary>
	/// Returns null, not an empty list, when the reply has no messages. CheckForDailyWheel checks
	/// for null before it indexes the list.
	/// </summary>
	public void GetMessages(Action<List<MessageEntity>> callback = null, PlayLiveEventHandler onError = null)
	{
		string _strCommand = "/message/get";

		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("MESSAGE = " + e.Message);
			
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			ArrayList _messages = _response["response"] as ArrayList;

			List<MessageEntity> _messagesList = null;
			if (_messages != null && _messages.Count > 0)
			{
				_messagesList = new List<MessageEntity>();
				for (int i = 0; i < _messages.Count; i++)
				{
					MessageEntity _message = MessageEntity.CreateMessageEntity(_messages[i] as Hashtable);
					_messagesList.Add(_message);
				}
			}
			
			if (callback != null)
				callback(_messagesList);
		}, delegate(object sender, PlayLiveEventArgs e) {
				Utils.Log("ERROR MESSAGE = " + e.Message);
				if (onError != null)
					onError(sender, e);
		}, _strCommand, null, true, "POST", null);
	}

	/// <summary>
	/// Fetches the "local.harry_profile" section and flattens the properties of every returned
	/// profile into one table. When two profiles share a key, the later profile's value wins.
	/// </summary>
	public void GetHarryProfile(Action<Hashtable> callback = null, Action failCallback = null)
	{
		ProfileEventHandler _successHandler = delegate(object sender, ProfileEventArgs e) {
			Hashtable _response = new Hashtable();
			foreach(Profile _profile in e.Profiles)
			{
				foreach(KeyValue _keyValue in _profile.Properties)
				{
					if(_response.ContainsKey(_keyValue.Key))
					{
						_response[_keyValue.Key] = _keyValue.Value;
					}
					else
					{
						_response.Add(_keyValue.Key, _keyValue.Value);
					}
				}
			}

			if(callback != null)
				callback(_response);
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if(failCallback != null)
				failCallback();
		};

		ProfileServices.GetProfile(_successHandler, _failHandler, "local.harry_profile");
	}

	public void GetLeaderboardsProfiles(string[] ids, Action<Dictionary<string, LeaderboardProfileEntity> > callback = null, Action failCallback = null)
	{
		// An empty id array short-circuits: the callback gets an empty dictionary and no request
		// is sent.
		if (ids.Length <= 0)
		{
			Dictionary<string, LeaderboardProfileEntity> _response = new Dictionary<string, LeaderboardProfileEntity>();
			if(callback != null)
				callback(_response);
			return;
		}

		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			Dictionary<string, LeaderboardProfileEntity> _dict = new Dictionary<string, LeaderboardProfileEntity>();

			Hashtable _results = MiniJSON.JsonDecode(e.Message) as Hashtable;
			Hashtable _result = _results["response"] as Hashtable;
			// Each requested id must be present in the reply with a "local.harry_profile" table,
			// because the code casts and indexes it directly. A missing "response" table gives an
			// empty dictionary.
			if (_result != null)
			{
				for (int i = 0; i < ids.Length; i++)
				{
					_dict.Add(ids[i], LeaderboardProfileEntity.CreateLeaderboardProfileEntity((_result[ids[i]] as Hashtable)["local.harry_profile"] as Hashtable));
				}
			}

			if(callback != null)
				callback(_dict);
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if(failCallback != null)
				failCallback();
		};
		
		
		ProfileServices.GetProfiles(_successHandler, _failHandler, "local.harry_profile", ids);
	}

	/// <summary>
	/// Writes the given properties into the "local.harry_profile" section. The callback gets true
	/// on success and false on failure.
	/// </summary>
	public void UpdateHarryProfile(KeyValue[] properties, Action<bool> callback = null)
	{
		BooleanEventHandler _successHandler = delegate(object sender, BooleanEventArgs e) {
			if(callback != null)
				callback(true);
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if(callback != null)
				callback(false);	
		};

		Profile[] _profiles = {new Profile ("local.harry_profile", properties)};
		ProfileServices.UpdateProfile(_successHandler, _failHandler, _profiles);
	}

	/// <summary>
	/// Saves the reply's "Settings" table into ParametersManager first, so parameter lookups
	/// already see the server values when the GameDataEntity is handed back.
	/// </summary>
	public void GetGameData(Action<GameDataEntity> successCallback = null, Action failCallback = null)
	{
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("GetGameData Success: " + e.Message);

			Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
			Hashtable _response = _result ["response"] as Hashtable;

			Hashtable _settings = _response["Settings"] as Hashtable;
			ParametersManager.Instance.SaveParameters(_settings);

			GameDataEntity _gameDataEntity = GameDataEntity.CreateGameDataEntity(_settings);
			if(successCallback != null)
				successCallback(_gameDataEntity);
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if(failCallback != null)
				failCallback();
		};
		
		TurnBasedGameServices.GetGameData(_successHandler, _failHandler);
	}

	/// <summary>
	/// A successful reply is what marks the session Connected. The reply is merged with local
	/// values, saved to ProfileManager, then converted to an entity. With overridePictureAndName
	/// false the server's picture and name are kept, which LoginToEvmeRia relies on.
	/// </summary>
	public void GetProfileData(Action<ProfileDataEntity> successCallback = null, Action failCallback = null, bool overridePictureAndName = true)
	{
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
					
			ConnectionState = NetworkManagerState.Connected;
			Utils.Log("GetProfileData Success: " + e.Message);
			
			Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
			Hashtable _response = _result ["response"] as Hashtable;
			AddLocalValuesToResponse(_response, overridePictureAndName);

			ProfileManager.Instance.SaveProfile(_response);
			ProfileDataEntity _profileDataEntity = ProfileDataEntity.CreateProfileDataEntity(_response);
			
			if(successCallback != null)
				successCallback(_profileDataEntity);
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if(failCallback != null)
				failCallback();
		};
		
		TurnBasedGameServices.GetProfileData(_successHandler, _failHandler);
	}

	/// <summary>
	/// Copies local progress into a server reply, and only when a local profile exists. Every key
	/// copied must exist in ProfileHashtable and be absent from the reply, because Hashtable.Add
	/// rejects a key that is already present.
	/// </summary>
	private void AddLocalValuesToResponse(Hashtable _response, bool overridePictureAndName = true) {
		if(ProfileManager.Instance.ProfileHashtable.Count > 0) {
			// Walks the integer values of the enums from Classic through Intruder and from Easy
			// through Hard, so the key set follows the enums' numeric order.
			for (int i = (int)GameplayType.Classic; i <= (int)GameplayType.Intruder; i++)
			{
				for (int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++)
				{
					// For example, GameplayType.Classic with Difficulty.Easy gives the key
					// "unlockRank_easy_classic".
					string _key = "unlockRank_" + ((Difficulty) j).ToString().ToLower() + "_" + ((GameplayType) i).ToString().ToLower();
					_response.Add(_key, ProfileManager.Instance.ProfileHashtable[_key].ToString());
				}
			}
			// TV keys have no gameplay-type part and there is one per difficulty, e.g.
			// "unlockRank_TV_hard".
			for(int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++) {
				string _key = "unlockRank_TV_" + ((Difficulty) j).ToString().ToLower();
				_response.Add(_key, ProfileManager.Instance.ProfileHashtable[_key].ToString());
			}

			// When overriding, the local picture and name replace the server's, and a null local
			// picture becomes an empty string.
			if (overridePictureAndName) {
				if(ProfileManager.Instance.ProfileHashtable.ContainsKey("Picture")) {

					if (!_response.ContainsKey("Picture")) {
						_response.Add("Picture", string.Empty);
					}


					if (ProfileManager.Instance.ProfileHashtable["Picture"] == null)
					{
						_response["Picture"] = string.Empty;
					}
					else
					{
						_response["Picture"] = ProfileManager.Instance.ProfileHashtable["Picture"].ToString();
					}
				}

				if(ProfileManager.Instance.ProfileHashtable.ContainsKey("PlayerName")) {
                    Debug.Log(ProfileManager.Instance.ProfileHashtable["PlayerName"]);
					_response["PlayerName"] = ProfileManager.Instance.ProfileHashtable["PlayerName"].ToString();
                    
				}
			}
			

			// Also copies every key listed in GameGlobals.keysInitialising, under the same
			// presence rules as the unlock keys.
			foreach(string _key in GameGlobals.keysInitialising) {
				_response.Add(_key, ProfileManager.Instance.ProfileHashtable[_key].ToString());
			}
		}

	}

	/// <summary>
	/// Sends the XP and token amounts. Like GetProfileData, it merges local values (picture and
	/// name overridden) into the returned profile before saving it.
	/// </summary>
	public void AddRewardToProfile(int XP, int tokens, Action<ProfileDataEntity> successCallback = null, Action failCallback = null)
	{

		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("Add reward success: " + e.Message);

			Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
			Hashtable _response = _result["response"] as Hashtable;
			AddLocalValuesToResponse(_response);
			ProfileManager.Instance.SaveProfile(_response);
			ProfileDataEntity _profileDataEntity = ProfileDataEntity.CreateProfileDataEntity(_response);

			if(successCallback != null)
				successCallback(_profileDataEntity);
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (failCallback != null)
				failCallback();
		};
		
		TurnBasedGameServices.AddRewardData(XP, tokens, _successHandler, _failHandler);
	}

	/// <summary>
	/// Links an external provider login to the current session's account id, so a session must
	/// already exist. The callback reports true or false.
	/// </summary>
	public void AccountAttachProvider(string userID, string accessToken, Action<bool> callback = null)
	{
		string _strCommand = "/account/attachProvider";

		Hashtable _params = new Hashtable();
		_params.Add("user_id", userID);
		_params.Add("playlive_id", ServiceManager.Instance.CurrentSession.AccountID);
		_params.Add("provider_name", "facebook");
		_params.Add("access_token", accessToken);

		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("ATTACH PROVIDER = " + e.Message);
			if (callback != null)
				callback(true);
		},
		delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("ERROR ATTACH PROVIDER = " + e.Message);
			if (callback != null)
				callback(false);
		},
		_strCommand, _params, true, "POST", null);
	}

	/// <summary>
	/// When the provider connection succeeds, the token and user id are stored and profile data is
	/// fetched without overriding picture or name. Those two values are written locally, and only
	/// after that write completes are the config, tokens and widget refreshed and the caller's
	/// success callback run.
	/// </summary>
	public void LoginToEvmeRia(string accessToken, string userID, SessionEventHandler successCallback = null, PlayLiveEventHandler failCallback = null)
	{
		AccountServices.ConnectWithEvmeRia(delegate(object s, SessionEventArgs e) {
			PlayerPrefs.SetString("evmeria_access_token", accessToken);

			GameGlobals.SetEvmeRiaUserID(userID);
			
			Utils.Log("CONNECTED WITH EVMERIA TOKEN");
			Instance.GetProfileData(delegate(ProfileDataEntity profileData) {

				KeyValue[] keyValues = new KeyValue[2];
				keyValues[0] = new KeyValue("PlayerName", profileData.Name);
				keyValues[1] = new KeyValue("Picture", profileData.Picture);
				ProfileManager.Instance.UpdateProfileKeyValuesLocally(keyValues, delegate(bool result) {
					ProfileManager.Instance.ReloadProfileConfigFile(profileData);
					TokenManager.Instance.HandleProfileData(profileData);
					ProfileManager.Instance.UpdateProfilePictureOnWidget();
					if(successCallback != null)
						successCallback(s, e);
				});
			}, null, false);
		}, delegate(object se, PlayLiveEventArgs ee) {
			if(failCallback != null)
				failCallback(se, ee);
		}, accessToken, userID);
	}

	/// <summary>
	/// Runs after the web view returns and picks between a merge and a plain login. Every path ends
	/// in LoginToEvmeRia and hides the loading popup, then runs the callback stored by
	/// OpenEvmeRiaConnection.
	/// </summary>
	private void HandleLoginToEvmeRia(string _accessToken, string _userID, string _currentlySavedAccessToken)
	{
		EvmeRiaIDsToAccountIds(_userID, delegate(string accID) {

					// A merge is tried only when the provider user id maps to no backend account
					// and no token was saved before this login. In that case the current guest
					// account is merged into the provider login.
					if (string.IsNullOrEmpty(accID) && string.IsNullOrEmpty(_currentlySavedAccessToken)) {
						Debug.LogError("Trying to merge....");
						Debug.LogError("_userID: " + _userID + ", accountID: " + ServiceManager.Instance.CurrentSession.AccountID + ", accID: " + accID);
						MergeGuestWithEvmeRiaAccount(_accessToken, _userID, ServiceManager.Instance.CurrentSession.AccountID, delegate(object s, PlayLiveEventArgs e) {
							Debug.LogError("Success! Loging to account.....");
							LoginToEvmeRia(_accessToken, _userID, delegate(object s2, SessionEventArgs e2) {
								if(GameGlobals.playerProfile != null) {
									TokenManager.Instance.HandleTimeDifferenceForTokens();
								}
								PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
								if(callbackOnLogin != null)
									callbackOnLogin();
								// rewardLogin comes from OpenEvmeRiaConnection. Bonus tokens are
								// granted only on the successful merge path.
								if(rewardLogin) {
									Flurry.LogEvent("Tutorial_Connect_CYMERO", null);
									Debug.Log("Get tokens for first login to EvmeRia");
									TokenManager.Instance.AddTokens(EvmeRiaPopup.CountBonusToken, null, delegate {
									});
								}
							});
						}, delegate(object s, PlayLiveEventArgs e) {
							// A failed merge still logs into the provider account, but without the
							// bonus.
							Debug.LogError("Merge failed, logging to given account");
							LoginToEvmeRia(_accessToken, _userID, delegate(object s2, SessionEventArgs e2) {
								if(GameGlobals.playerProfile != null) {
									TokenManager.Instance.HandleTimeDifferenceForTokens();
								}
								PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
								if(callbackOnLogin != null)
									callbackOnLogin();
							});
						});
					} else {
						// Reached when an account already exists for the user id or a token was
						// saved earlier; it logs in directly.
						Debug.LogError("accID is null, trying to login.....");
						LoginToEvmeRia(_accessToken, _userID, delegate(object s2, SessionEventArgs e2) {
							if(GameGlobals.playerProfile != null) {
								TokenManager.Instance.HandleTimeDifferenceForTokens();
							}
							PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
							if(callbackOnLogin != null)
								callbackOnLogin();
						});
					}
				}, null);
	}

	/// <summary>
	/// Resolves a provider user id to a backend account id. The callback gets the "account_id" of
	/// the first match, or null when the list is missing or empty.
	/// </summary>
	public void EvmeRiaIDsToAccountIds(string evmeRiaID, Action<string> callback, PlayLiveEventHandler onError = null)
	{
		string _strCommand = "/account/oauth/toaccount?provider=evmeRia&oauth_account_id_list=" + evmeRiaID;
		
		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("EvmeRiaIDsToAccountIds = " + e.Message);
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			ArrayList _accIds = _response["response"] as ArrayList;
			
			string _accID = null;
			if (_accIds != null && _accIds.Count > 0)
			{
				_accID = ServiceManager.Instance.DecodeString(_accIds[0] as Hashtable, "account_id");
			}

			if (callback != null)
				callback(_accID);
		}, onError, _strCommand, null, true, "GET", null);
	}

	/// <summary>
	/// Posts the provider credentials together with the guest account id. onSuccess receives the
	/// raw event for any reply that reaches the success handler.
	/// </summary>
	public void MergeGuestWithEvmeRiaAccount(string accessToken, string userID, string playliveID, 
		PlayLiveEventHandler onSuccess = null, PlayLiveEventHandler onError = null)
	{
		string _strCommand = "/account/merge";
		
		Hashtable _params = new Hashtable();
		_params.Add("user_id", userID);
		_params.Add("playlive_id", playliveID);
		_params.Add("provider_name", "evmeRia");
		_params.Add("access_token", accessToken);
		
		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
			int _code = ServiceManager.Instance.DecodeInteger(_result,"code");
				
			if (onSuccess != null)
				onSuccess(sender, e);
		}, onError, _strCommand, _params, true, "POST", null);
	}

	/// <summary>
	/// Uses only the first entry of "Tournaments" and stamps it with the reply's "ServerTime",
	/// parsed by DateTime.Parse in the current culture. The callback gets null when there is no
	/// tournament or the request fails.
	/// </summary>
	public void GetTournament(Action<TournamentEntity> callback = null)
	{
		
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("GET TOURNAMENT = " + e.Message);
			
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			Hashtable _responseData = _response ["response"] as Hashtable;
			ArrayList _tournaments = _responseData ["Tournaments"] as ArrayList;

            foreach (string key in (_response["response"] as Hashtable).Keys)
            {
                Debug.Log(string.Format("response : {0}: {1}", key, (_response["response"] as Hashtable)[key]));
            }
            if (_tournaments != null)
            {
                foreach (object obj in _tournaments)
                {
                    foreach (string key in (obj as Hashtable).Keys)
                    {
                        Debug.Log(string.Format("turnament : {0}: {1}", key, (obj as Hashtable)[key]));
                    }
                }
            }

            if (_tournaments != null && _tournaments.Count > 0)
            {
                TournamentEntity _currentTournament = TournamentEntity.CreateTournamentEntity(_tournaments[0] as Hashtable);
                Debug.Log("_currentTournament : " + (_currentTournament == null ? "null" : "not null"));
                Debug.Log("ServiceManager.Instance : " + (ServiceManager.Instance == null ? "null" : "not null"));
                _currentTournament.ServerTime = DateTime.Parse(ServiceManager.Instance.DecodeString(_responseData, "ServerTime"));
				if (callback != null)
					callback(_currentTournament);
			}
			else
			{
				if (callback != null)
					callback(null);
			}

		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(null);
		};

		TurnBasedGameServices.GetTournament(_successHandler, _failHandler);

	}

	/// <summary>
	/// Creates a match for the tournament id and stores the returned progress as
	/// CurrentlyRunningTournamentProgress, which StartTournamentRound and EndTournamentRound read.
	/// </summary>
	public void StartTournament(int tournament, Action<TournamentProgressEntity> callback = null, Action callbackOnTournamentAlreadyPlayed = null)
	{
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			
			Utils.Log("TOURNAMENT START = " + e.Message);
			
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;

			Hashtable _responseData = _response["response"] as Hashtable;

			if(_responseData != null) {
				TournamentProgressEntity _tournamentProgress = TournamentProgressEntity.CreateTournamentProgressEntity(_responseData);
				Instance.CurrentlyRunningTournamentProgress = _tournamentProgress;

				if (callback != null) {
					callback(_tournamentProgress);
                }
			} else {
				if (callback != null) {
					callback(null);
                }
			}
			
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {

			// On failure the callback always gets null first. If the second callback is given, a
			// 403 code whose message is exactly "Tournament already played on this device." also
			// triggers it.
			if (callback != null)
				callback(null);

			if (callbackOnTournamentAlreadyPlayed != null) {
				Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
				int _code = ServiceManager.Instance.DecodeInteger(_result,"code");
				Hashtable _response = _result ["response"] as Hashtable;

				if (_code == 403 && ServiceManager.Instance.DecodeString(_response, "message").Equals("Tournament already played on this device.")) {
					callbackOnTournamentAlreadyPlayed();
				}
            }
		};
		
		// The match carries the device identifier. With GameGlobals.isCheats a new random
		// 100-character string is sent instead, so each call presents a different id.
		if (GameGlobals.isCheats)
		{
			TurnBasedGameServices.CreateMatch(_successHandler, _failHandler, tournament, GameGlobals.GenerateRandomString(100));
		}
		else
		{
			TurnBasedGameServices.CreateMatch(_successHandler, _failHandler, tournament, SystemInfo.deviceUniqueIdentifier);
		}
	}

	/// <summary>
	/// Loads the player's matches for the tournament and keeps the first as the current progress.
	/// An empty list calls the callback with null; failCallback runs only when the request itself
	/// fails.
	/// </summary>
	public void GetTournamentProgress(int tournament, Action<TournamentProgressEntity> callback = null, Action failCallback = null)
	{
		
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			
			Utils.Log("TOURNAMENT PROGRESS = " + e.Message);
			
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			
			ArrayList _tournaments = _response ["response"] as ArrayList;
			
			if (_tournaments != null && _tournaments.Count > 0)
			{
				TournamentProgressEntity _tournamentProgress = TournamentProgressEntity.CreateTournamentProgressEntity(_tournaments[0] as Hashtable);
				Instance.CurrentlyRunningTournamentProgress = _tournamentProgress;
				if (callback != null)
					callback(_tournamentProgress);
			}
			else
			{
				if (callback != null)
					callback(null);
			}
			
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (failCallback != null)
				failCallback();
		};
		
		TurnBasedGameServices.GetMatchList(_successHandler, _failHandler, tournament);
	}

	/// <summary>
	/// Loads one match by id and makes it the current progress. The callback gets null on an empty
	/// reply or a failure.
	/// </summary>
	public void GetTournamentProgressDetails(int matchID, Action<TournamentProgressEntity> callback = null)
	{
		
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			
			Utils.Log("TOURNAMENT PROGRESS DETAILS = " + e.Message);

            Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;

            Hashtable _responseData = _response["response"] as Hashtable;
			
			if (_responseData != null)
			{

				TournamentProgressEntity _tournamentProgress = TournamentProgressEntity.CreateTournamentProgressEntity(_responseData);
				Instance.CurrentlyRunningTournamentProgress = _tournamentProgress;
				if (callback != null)
					callback(_tournamentProgress);
			}
			else
			{
				if (callback != null)
					callback(null);
			}
			
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(null);
		};
		
		TurnBasedGameServices.GetMatchInfo(_successHandler, _failHandler, matchID);
	}



	/// <summary>
	/// CurrentlyRunningTournamentProgress must be set, because its match and player ids are read
	/// while the request is built. Score and time in milliseconds are sent as strings.
	/// </summary>
	public void EndTournamentRound(int score, int timeMS, Action<TournamentProgressEntity> callback = null)
	{
		
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			
			Utils.Log("End round response = " + e.Message);
			// The per-account "SendEndTurnEvent" value is reset to 0 on success and on failure
			// alike, so it is cleared whatever the outcome.
			ES.Save("SendEndTurnEvent" + ServiceManager.Instance.CurrentSession.AccountID, 0);
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;

			Hashtable _responseData = _response["response"] as Hashtable;

			if (_responseData != null)
			{
				TournamentProgressEntity _tournamentProgress = TournamentProgressEntity.CreateTournamentProgressEntity(_responseData);
				Instance.CurrentlyRunningTournamentProgress = _tournamentProgress;
				if (callback != null)
					callback(_tournamentProgress);
			}
			else
			{
				if (callback != null)
					callback(null);
			}

		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			ES.Save("SendEndTurnEvent" + ServiceManager.Instance.CurrentSession.AccountID, 0);
			if (callback != null)
				callback(null);
		};
		
		TurnBasedGameServices.EndTurn(_successHandler, _failHandler, Instance.CurrentlyRunningTournamentProgress.MatchID.ToString(), Instance.CurrentlyRunningTournamentProgress.PlayerID.ToString(), score.ToString(), timeMS.ToString());
	}

	/// <summary>
	/// Same precondition as EndTournamentRound; a successful reply replaces the current progress.
	/// </summary>
	public void StartTournamentRound(Action<TournamentProgressEntity> callback = null)
	{
		
		PlayLiveEventHandler _successHandler = delegate(object sender, PlayLiveEventArgs e) {
			
			Utils.Log("Start round response = " + e.Message);

			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;

			Hashtable _responseData = _response["response"] as Hashtable;
			
			if (_responseData != null)
			{
				
				TournamentProgressEntity _tournamentProgress = TournamentProgressEntity.CreateTournamentProgressEntity(_responseData);
				Instance.CurrentlyRunningTournamentProgress = _tournamentProgress;
				if (callback != null)
					callback(_tournamentProgress);
			}
			else
			{
				if (callback != null)
					callback(null);
			}
			
		}, _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(null);
		};
		
		TurnBasedGameServices.StartTurn(_successHandler, _failHandler, Instance.CurrentlyRunningTournamentProgress.MatchID.ToString(), Instance.CurrentlyRunningTournamentProgress.PlayerID.ToString());
	}

	/// <summary>
	/// Needs CurrentlyRunningTournament for its leaderboard id. With isFriend, limit and offset are
	/// not passed, and scores are asked for using the ids in SocialFramework's friends list. The
	/// callback gets null on failure.
	/// </summary>
	public void GetTournamentLeaderboardScores(Action<List<Score>> callback, int limit = -1, int offset = -1, bool isFriend = false)
	{
		GetScoresEventHandler _successHandler = delegate(object sender, GetScoresEventArgs e) {
			if (e.IsSucceed)
			{
				List<Score> _scores = new List<Score>();
				for (int i = 0; i < e.Scores.Length; i++)
				{
					_scores.Add(e.Scores[i]);
				}
				if (callback != null)
					callback(_scores);
			}
			else
			{
				if (callback != null)
					callback(null);
			}
			
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(null);
		};

		if (!isFriend)
		{
			LeaderboardServices.GetLeaderboardScores(_successHandler, _failHandler, Instance.CurrentlyRunningTournament.LeaderboardID, null, limit, offset);
		}
		else
		{
			string[] _facebookIds = new string[SocialFramework.Instance.friends.Count];
			for (int i = 0; i < SocialFramework.Instance.friends.Count; i++)
			{
				_facebookIds[i] = SocialFramework.Instance.friends[i].id;
				Debug.Log("friend facebook id: " + _facebookIds[i]);
			}
			LeaderboardServices.GetFriendsLeaderboardScores(_successHandler, _failHandler, Instance.CurrentlyRunningTournament.LeaderboardID, "facebook", _facebookIds);
		}
	}

	/// <summary>
	/// The callback runs on success and failure alike, so it marks completion, not success.
	/// </summary>
	public void SendTournamentLeaderboardScore(int score, Action callback)
	{
		BooleanEventHandler _successHandler = delegate(object sender, BooleanEventArgs e) {
			if (callback != null)
				callback();
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback();
		};

		LeaderboardServices.PostScore(_successHandler, _failHandler, Instance.CurrentlyRunningTournament.LeaderboardID, score);
	}

	/// <summary>
	/// Reports rank 0 when the "filter=me" query succeeds but returns no score, and -1 when the
	/// request fails or IsSucceed is false.
	/// </summary>
	public void GetMyTournamentRank(Action<int> callback)
	{
		GetScoresEventHandler _successHandler = delegate(object sender, GetScoresEventArgs e) {
			if (e.IsSucceed)
			{
				int _rank = 0;
				if (e.Scores.Length > 0)
				{
					_rank = e.Scores[0].Rank;
				}
				if (callback != null)
					callback(_rank);
			}
			else
			{
				if (callback != null)
					callback(-1);
			}
			
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(-1);
		};
		
		LeaderboardServices.GetLeaderboardScores(_successHandler, _failHandler, Instance.CurrentlyRunningTournament.LeaderboardID, "filter=me", -1, -1);
	}

	/// <summary>
	/// Takes a leaderboard id directly instead of using the current tournament. Both values are -1
	/// when nothing comes back.
	/// </summary>
	public void GetMyTournamentRankAndScore(string tournament, Action<int, int> callback)
	{
		GetScoresEventHandler _successHandler = delegate(object sender, GetScoresEventArgs e) {
			int _rank = -1;
			int _score = -1;
			if (e.IsSucceed && e.Scores.Length > 0)
			{
				_rank = e.Scores[0].Rank;
				// Integer division by GameGlobals.ScoreMultiplier: with a multiplier of 100, a
				// stored 12345 becomes 123.
				_score = e.Scores[0].Value / GameGlobals.ScoreMultiplier;
			}
			
			if (callback != null)
				callback(_rank, _score);

		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(-1,-1);
		};
		
		LeaderboardServices.GetLeaderboardScores(_successHandler, _failHandler, tournament, "filter=me", -1, -1);
	}

	/// <summary>
	/// Toggles provider login. Without a stored token it opens the sign-in web view, whose result
	/// comes back through webViewReloaded; with a token it clears tournament state and logs out.
	/// </summary>
	public void OpenEvmeRiaConnection(bool rewardLogin = false, Action callbackOnLogin = null)
	{
		// Kept in fields because the web view result arrives later, in HandleLoginToEvmeRia.
		this.rewardLogin = rewardLogin;
		this.callbackOnLogin = callbackOnLogin;
		
		// On resume, OnApplicationPause sees this flag, clears it, suppresses the ad and skips the
		// one-hour reload.
		GameGlobals.isAdPressed = true;
        Debug.Log("I'm in OpenEvmeRiaConnection now!");
		if (!Instance.HaveEvmeRiaToken)
		{
			string _requestUri = "https://login.example/oauth/signin_mobile?response_type=code&redirect_uri=http%3A%2F%2Fquiz-backend.example%2FEvmeRia%2Ftoken%3FX-API-Key%3DYOUR_API_KEY%26X-API-Sig%3DYOUR_API_SIG%26url%3Dquiz-backend.example&client_id=YOUR_CLIENT_ID&url%3Dquiz-backend.example&recover_password_callback=CAPTURE.recoverPasswordCallback";
			AndroidExternal.DisplayWebView(_requestUri);
		}
		else
		{
			CurrentlyRunningTournamentProgress = null;
			CurrentlyRunningTournament = null;
			
			LogoutFromEvmeRia();
		}
	}

	/// <summary>
	/// Clears the guest credentials and provider token, resets the first-launch flag and the local
	/// profile, reloads the Initialiser scene, then clears achievement data.
	/// </summary>
	public void LogoutFromEvmeRia()
	{
		PlayerPrefs.SetString("emailAddress", string.Empty);
		PlayerPrefs.SetString("password", string.Empty);
		PlayerPrefs.SetString("evmeria_access_token", string.Empty);
		PlayerPrefs.SetString("evmeria_user_id", string.Empty);
		PlayerPrefs.SetInt("is_first_launch", 0);

		ProfileManager.Instance.ProfileHashtable = new Hashtable();

		ScreenFlowManager.LoadLevel("Initialiser", false);

        AchievementsProgressManager.Instance.ClearData();
	}

	/// <summary>
	/// Receives the web view's page text and shows a loading popup, which the login paths hide
	/// later. The saved token is read before HandleLoginToEvmeRia runs, because that method uses it
	/// to decide whether to merge.
	/// </summary>
	public void webViewReloaded(string result)
	{
		PopupManager.Instance.ShowPopup<LoadingPopup>();
		Utils.Log("webViewReloaded result received");
		// Keeps the span from the first '{' to the first '}' after it. For example, text like
		// ok{"access_token":"a","user_id":"u"}end becomes just the braced object, so the payload
		// must be a flat JSON object.
		result = result.Substring(result.IndexOf('{'), result.Length - result.IndexOf('{'));
		result = result.Substring(0, result.IndexOf('}') + 1);
		Utils.Log("Returned from webview");
		Hashtable _results = MiniJSON.JsonDecode(result) as Hashtable;
		string _accessToken = ServiceManager.Instance.DecodeString(_results, "access_token");
		string _userID = ServiceManager.Instance.DecodeString(_results, "user_id");
		string _currentlySavedAccessToken = PlayerPrefs.GetString("evmeria_access_token", string.Empty);

		HandleLoginToEvmeRia(_accessToken, _userID, _currentlySavedAccessToken);
	}

	/// <summary>
	/// Fetches every achievement for the session's application and account and converts each one
	/// into a SocialPlatforms description. The callback gets null when the request fails or
	/// IsSucceed is false.
	/// </summary>
	public void GetAchievementsDescriptions(Action<IAchievementDescription[]> callback)
	{
		GetAchievementsEventHandler _successHandler = delegate(object sender, GetAchievementsEventArgs e) {
			if (e.IsSucceed)
			{
				IAchievementDescription[] _achievementsArray = new IAchievementDescription[e.Achievements.Length];
				for (int i = 0; i < e.Achievements.Length; i++)
				{
					Achievement _achievementPlaylive = e.Achievements[i];
					_achievementsArray[i] = SocialAchievementDescription.PlayliveAchievementToIAchievementDescription(_achievementPlaylive);
				}
				if (callback != null)
					callback(_achievementsArray);
			}
			else
			{
				if (callback != null)
					callback(null);
			}
			
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(null);
		};

		AchievementServices.GetAchievements(_successHandler, _failHandler, ServiceManager.Instance.CurrentSession.ApplicationID, ServiceManager.Instance.CurrentSession.AccountID, true);
	}

	/// <summary>
	/// Same request as GetAchievementsDescriptions, but each entry is converted into an
	/// IAchievement instead.
	/// </summary>
	public void GetAchievements(Action<IAchievement[]> callback)
	{
		GetAchievementsEventHandler _successHandler = delegate(object sender, GetAchievementsEventArgs e) {
			if (e.IsSucceed)
			{
				IAchievement[] _achievements = new IAchievement[e.Achievements.Length];
				for (int i = 0; i < e.Achievements.Length; i++)
				{
					Achievement _achievementPlaylive = e.Achievements[i];
					_achievements[i] = SocialAchievement.PlayliveAchievementToIAchievement(_achievementPlaylive);
				}
				if (callback != null)
					callback(_achievements);
			}
			else
			{
				if (callback != null)
					callback(null);
			}
			
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(null);
		};
		
		AchievementServices.GetAchievements(_successHandler, _failHandler, ServiceManager.Instance.CurrentSession.ApplicationID, ServiceManager.Instance.CurrentSession.AccountID, true);
	}
	
	/// <summary>
	/// The callback gets true only when the event reports IsSucceed, and false otherwise or on
	/// failure.
	/// </summary>
	public void LockAchievement(string achievementID, Action<bool> callback)
	{
		BooleanEventHandler _successHandler = delegate(object sender, BooleanEventArgs e) {
			if (e.IsSucceed)
			{
				if (callback != null)
					callback(true);
			}
			else
			{
				if (callback != null)
					callback(false);
			}
			
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(false);
		};

		AchievementServices.Lock(_successHandler, _failHandler, achievementID);
	}
	
	/// <summary>
	/// Same result rule as LockAchievement, applied to the unlock call.
	/// </summary>
	public void UnlockAchievement(string achievementID, Action<bool> callback)
	{
		BooleanEventHandler _successHandler = delegate(object sender, BooleanEventArgs e) {
			if (e.IsSucceed)
			{
				if (callback != null)
					callback(true);
			}
			else
			{
				if (callback != null)
					callback(false);
			}
			
		};
		PlayLiveEventHandler _failHandler = delegate(object sender, PlayLiveEventArgs e) {
			if (callback != null)
				callback(false);
		};
		
		AchievementServices.Unlock(_successHandler, _failHandler, achievementID);
	}

	/// <summary>
	/// Asks for in-app packages for the Google Play store. The list is empty when the reply has no
	/// array. No failure handler is passed, so a failed request never calls back.
	/// </summary>
	public void GetIAPPackages(Action<List<IapPackageEntity>> callback = null)
	{
		string _strCommand = string.Empty;
		
		_strCommand = "/iap/packages?store=google_play";
		
		ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			Utils.Log("IAP Packages = " + e.Message);
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			ArrayList _packages = _response["response"] as ArrayList;
            Debug.LogWarning(e.Message);
			List<IapPackageEntity> _packagesList = new List<IapPackageEntity>();
			if (_packages != null)
			{
				for (int i = 0; i < _packages.Count; i++)
				{
					IapPackageEntity _package = IapPackageEntity.CreateIapPackageEntity(_packages[i] as Hashtable);
					_packagesList.Add(_package);
				}
			}
			
			if (callback != null)
				callback(_packagesList);
		}, null, _strCommand, null, true, "GET", null);
	}

    /// <summary>
    /// Calls the no-ad callback at once when IsOnline is false. Otherwise it arms the ad timeout,
    /// fetches an ad, then loads the ad's landscape image through the request script before passing
    /// on the texture and click data.
    /// </summary>
    public void GetCymeroMobileAd(Action<Texture2D, string, string, string> AdCallback, Action NoAdAvailableCallback)
    {
        if (!IsOnline)
        {
            if (NoAdAvailableCallback != null)
                NoAdAvailableCallback();
            return;
        }

        _whileRetrievingAD = true;
        _timeoutAD = 0;

        GetCymeroMobileAds(delegate(CymeroMobileAdEntity ad) {
            if (ad == null)
            {
                _whileRetrievingAD = false;
                if (NoAdAvailableCallback != null)
                    NoAdAvailableCallback();
            }
            else
            {
                GameGlobals.LoadTexture2D(ServiceManager.Instance.RequestScript, (Texture texture) => {

                    _whileRetrievingAD = false;
                    if (AdCallback != null)
                        AdCallback(texture as Texture2D, ad.ClickURL, ad.ClickStat1, ad.ClickStat2);
                }, ad.FileLandscape);
            }
        });     
    }


    /// <summary>
    /// Builds the full ad URL from a device-class path, a random 9-digit numeric string and an
    /// escaped suffix. The reply is read under "pub", not "response".
    /// </summary>
    private void GetCymeroMobileAds(Action<CymeroMobileAdEntity> callback)
    {
        string _strCommand = string.Empty;

        string _pub;
        string _rand = GameGlobals.GenerateRandomNumericString(9);
        _pub = "www.ipad.example/accueil";
        if (GameGlobals.IsAndroidTablet())
        {
            _pub = "www.android-tablet.example/accueil";
        }
        else
        {
            _pub = "www.android-mobile.example/accueil";
        }
        _strCommand = string.Format("http://ads.example/2/{0}/1{1}", _pub, _rand);
        _strCommand += WWW.EscapeURL("@x30");

        ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
			
			Utils.Log("CYMERO mobile ads = " + e.Message);
			
			Hashtable _response = MiniJSON.JsonDecode(e.Message) as Hashtable;
			
			Hashtable _results = _response["pub"] as Hashtable;
			
			CymeroMobileAdEntity cymeroMobileAd = null;
			
			if (_results != null)
			{
				cymeroMobileAd = CymeroMobileAdEntity.CreateCymeroMobileAdEntity(_results);
			}

            // An ad is passed on only when its pixel URL is empty; a missing ad, or one with a
            // pixel URL, gives null.
            if (cymeroMobileAd == null || !string.IsNullOrEmpty(cymeroMobileAd.PixelURL))
            {
				if(callback != null)
					callback(null);
            }
            else
            {
				if(callback != null)
					callback(cymeroMobileAd);
            }
            
		}, null, _strCommand, null, false, "GET", string.Empty);
	}
    
    /// <summary>
    /// Sends the stored provider token to get a new one and saves the returned token and user id.
    /// The callback gets true on success and false on failure.
    /// </summary>
    public void RefreshEvmeRiaAccessToken(string accessToken, string userID, Action<bool> callback)
    {
        string _strCommand = "/account/oauth/refresh_token";
        
        Hashtable _params = new Hashtable();
        _params.Add("user_id", userID);
        _params.Add("provider_name", "evmeRia");
        _params.Add("app_id", ServiceManager.Instance.CurrentSession.ApplicationID);
        _params.Add("access_token", accessToken);
        
        ServiceManager.Instance.ProcessRequest(delegate(object sender, PlayLiveEventArgs e) {
            
            Utils.Log("Token refreshed");
            
            Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
            int _code = ServiceManager.Instance.DecodeInteger(_result,"code");
            
            Hashtable _response = _result["response"] as Hashtable;
            
            string _newAccessToken = ServiceManager.Instance.DecodeString(_response, "access_token");
            string _newUserID = ServiceManager.Instance.DecodeString(_response, "user_id");
            
            PlayerPrefs.SetString("evmeria_access_token", _newAccessToken);
            GameGlobals.SetEvmeRiaUserID(_newUserID);
            
            if (callback != null)
                callback(true);
        },
        delegate(object sender, PlayLiveEventArgs e) {
            
            if (callback != null)
                callback(false);
        },
        _strCommand, _params, true, "POST", null);
    }

	void Start()
	{
	}

	/// <summary>
	/// Runs only when the state is Connected or forceConnected is set, and outside the GamePlay
	/// scene. If the first returned message is unread, it is marked read. Then the wheel of fortune
	/// opens over MenuMain, or MenuMain loads directly when the per-device check refuses.
	/// </summary>
	public void CheckForDailyWheel(bool forceConnected = false)
	{
		if (ConnectionState == NetworkManagerState.Connected || forceConnected)
		{
			if(Application.loadedLevelName != "GamePlay") {
				Instance.GetMessages(delegate(List<MessageEntity> listOfMessages) {
					if (listOfMessages != null && listOfMessages.Count > 0 && !listOfMessages[0].IsRead) {
						Instance.ReadMessage(listOfMessages[0].ID.ToString(), delegate {
							if(GameGlobals.PerDeviceBlockerWheelAllowed())
							{
								WheelOfFortuneManager.InvokeWheelOfFortune("MenuMain", true);
							}
							else
							{
								ScreenFlowManager.LoadLevel("MenuMain", false); 
							}
						});
					}
				});
			}
		}
	}

	/// <summary>
	/// Passes the pause event to the notification and tournament managers before handling it here.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		NotificationManager.Instance.OnApplicationPause(pause);
		TournamentManager.Instance.OnApplicationPause(pause);
		
		if (pause)
		{
			// On resume this time is checked against a one-hour limit.
			timeOfPause = DateTime.Now;

			PingState = false;

			if (SendNotificationIfGameIsPaused)
			{
				SendNotificationIfGameIsPaused = false;
				
				int _maxTokens = ParametersManager.Instance.getInt("cost_game_tournamentBonus", 25);
				int _missingTokens = _maxTokens - TokenManager.Instance.GetTokens;
				// Example: with the default maximum of 25, 20 tokens held and a 60-second
				// interval, 5 missing tokens schedule the push 300 seconds ahead.
				DateTime _dateToSendPush = DateTime.Now + new TimeSpan(0, 0, (TokenManager.Instance.GetTokensInterval * _missingTokens)) ;
				
				// Needs CurrentlyRunningTournament. A PlayerPrefs marker per account and
				// tournament id limits the notification to one schedule.
				if (PlayerPrefs.GetInt("TokensForBonusRoundRefilledNotification" + ServiceManager.Instance.CurrentSession.AccountID + Instance.CurrentlyRunningTournament.TournamentID, 0) == 0)
				{
					Instance.SendNotificationIfGameIsPaused = true;
					PlayerPrefs.SetInt("TokensForBonusRoundRefilledNotification" + ServiceManager.Instance.CurrentSession.AccountID + Instance.CurrentlyRunningTournament.TournamentID, 1);
					NotificationManager.Instance.ScheduleLocalNotification(Helpers.LocalizePattern("IDS_TXT_PUSH_BONUS_ROUND"), _dateToSendPush);
				}
			}

			Utils.Log("*****PAUSE*****");
		}
		else
		{
			Utils.Log("*****UNPAUSE*****");

			// On resume, in order: the daily-wheel check, re-init of save and analytics, the token
			// refresh, the token refill, then the choice between suppressing the ad and reloading.
			CheckForDailyWheel();

			ES.Init();
			Flurry.Init();

			RefreshCYMEROAccessTokenManually();

			if(GameGlobals.playerProfile != null) {
				TokenManager.Instance.HandleTimeDifferenceForTokens();
			}

			// Returning from an external view opened by OpenEvmeRiaConnection only clears these
			// flags and suppresses the ad.
			if (GameGlobals.isAdPressed)
			{
				GameGlobals.isAdPressed = false;
				GameGlobals.doShowAd = false;
			}
			// load init when comeback from pause and timeofpause grater than 1 hour
			else if (ScreenFlowManager.Instance != null && DateTime.Now - timeOfPause > TimeSpan.FromHours(1) && Application.loadedLevelName != "GamePlay"
				&& Application.loadedLevelName != "Initialiser" && Application.loadedLevelName != "MenuResult"
				    && !PurchaseManager.Instance.IsWhilePurchase && !SocialFramework.Instance.IsLoggingIntoFB)
			{
				// Full reload through Initialiser after more than an hour away. It is skipped in
				// GamePlay, Initialiser or MenuResult, and while a purchase or a social login is
				// in progress.
				ScreenFlowManager.LoadLevel("Initialiser", true);
			}
		}
	}

	/// <summary>
	/// Skipped in the Initialiser scene. A refresh is sent only when both the token and the user id
	/// are stored, and its result is ignored.
	/// </summary>
	private void RefreshCYMEROAccessTokenManually()
	{
        if (Application.loadedLevelName != "Initialiser")
        {
            string _accessToken = PlayerPrefs.GetString("evmeria_access_token", string.Empty);
            string _userID = PlayerPrefs.GetString("evmeria_user_id", string.Empty);
            if (!string.IsNullOrEmpty(_accessToken) && !string.IsNullOrEmpty(_userID))
            {
                Instance.RefreshEvmeRiaAccessToken(_accessToken, _userID, delegate (bool r)
                {
                });
            }
        }
	}

    private float _timerToRefreshToken;
    /// <summary>
    /// 1 × 60 × 15 = 900 seconds, so Update refreshes the provider token every 15 minutes of
    /// unpaused play.
    /// </summary>
    private float _timerToRefreshTokenMax = 1f * 60f * 15f;

	/// <summary>
	/// Each frame runs, in order: notifications, the token-refresh timer, the ad display timer, the
	/// one-time token refill, the reward-sync timer, connection monitoring and the ad timeout.
	/// </summary>
	void Update() {

		NotificationManager.Instance.Update();

        _timerToRefreshToken += Time.deltaTime;
        if (_timerToRefreshToken >= _timerToRefreshTokenMax)
        {
            _timerToRefreshToken = 0;
            RefreshCYMEROAccessTokenManually();
        }

		GameGlobals.timeToDisplayAdPassed += Time.deltaTime;

		// One-shot: the token time difference is handled on the first frame in which a player
		// profile exists.
		if(!_isTokensRefilled && GameGlobals.playerProfile != null) {
			_isTokensRefilled = true;
			TokenManager.Instance.HandleTimeDifferenceForTokens();
		}

		// Once enabled, this sends AddExp(0) every second. The timer is reset right away and again
		// when the reply arrives.
		if (_shouldUpdateRewards && !IsFirstLaunchFromInitialiser)
		{
			_sendUpdateTokensExpTimer += Time.deltaTime;
			if (_sendUpdateTokensExpTimer >= _sendUpdateTokensExpMaxTimer)
			{
				ProfileManager.Instance.AddExp(0, delegate(bool result) {
					_sendUpdateTokensExpTimer = 0;
				});

				_sendUpdateTokensExpTimer = 0.0f;
			}
		}

		MonitorConnection();
		UpdateADTimeout();
    }

	/// <summary>
	/// Created empty in BaseInitialization.
	/// </summary>
	public Dictionary<PackType, PackInfoEntity> PacksInfoDictionary;

	/* Tournament members */
	public TournamentEntity CurrentlyRunningTournament;
	/// <summary>
	/// Current match progress. The tournament start, progress and round calls set it, the round
	/// requests read it, and OpenEvmeRiaConnection clears it before logging out.
	/// </summary>
	public TournamentProgressEntity CurrentlyRunningTournamentProgress;

	/// <summary>
	/// Set by OpenEvmeRiaConnection and read by HandleLoginToEvmeRia when the web view result
	/// arrives.
	/// </summary>
	bool rewardLogin;
	Action callbackOnLogin;

	private bool _whileRetrievingAD;
	/// <summary>
	/// Seconds an ad fetch may run before UpdateADTimeout gives up.
	/// </summary>
	private float _maxTimeoutAD = 5;
	private float _timeoutAD;

	/// <summary>
	/// After 5 seconds of ad fetching, this clears the flag and hides the loading popup. A reply
	/// that arrives later still calls back.
	/// </summary>
	private void UpdateADTimeout() {
		if(_whileRetrievingAD) {
			_timeoutAD += Time.deltaTime;
			if(_timeoutAD >= _maxTimeoutAD) {
				_timeoutAD = 0;
				_whileRetrievingAD = false;
				PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
			}
		}
	}

    /// <summary>
    /// Written on each pause and read on resume for the one-hour check.
    /// </summary>
    private DateTime timeOfPause;

	/// <summary>
	/// Going online needs: state not Connected, ping reachable, PingState set, and a scene other
	/// than Initialiser or _WebLogin. Going offline happens only after the ping has been lost for
	/// at least GameGlobals.PingLostTimeToDisconnect.
	/// </summary>
	private void MonitorConnection()
	{
		if (!IsConnectedToPlaylive && ServiceManager.Instance.IsPingReachable && Application.loadedLevelName != "Initialiser" && PingState
		    && Application.loadedLevelName != "_WebLogin")
		{
			Utils.LogError("GO TO ONLINE MODE");
			// Connected is set before reconnecting, so the next frame does not start a second
			// reconnect.
			ConnectionState = NetworkManagerState.Connected;
			HandleReconnectToGame();
		}
		else if (IsConnectedToPlaylive && !ServiceManager.Instance.IsPingReachable && ServiceManager.Instance.PingLostFor >= GameGlobals.PingLostTimeToDisconnect)
		{
			Utils.LogError("GO TO OFFLINE MODE");
			ConnectionState = NetworkManagerState.NotConnected;
		}
	}

	private bool _isTokensRefilled;

	/// <summary>
	/// Chooses the reconnect path: the provider token if one is stored, otherwise the stored guest
	/// credentials, otherwise a newly generated guest account.
	/// </summary>
	public void HandleReconnectToGame()
	{
		string _accessToken = PlayerPrefs.GetString("evmeria_access_token", string.Empty);
		string _userID = PlayerPrefs.GetString("evmeria_user_id", string.Empty);
		if (!string.IsNullOrEmpty(_accessToken))
		{
			Instance.LoginToEvmeRia(_accessToken, _userID, delegate(object sender, SessionEventArgs e) {
				ReconnectProfile();
			}, delegate(object sender, PlayLiveEventArgs e) {
				Hashtable _result = MiniJSON.JsonDecode(e.Message) as Hashtable;
				int _code = ServiceManager.Instance.DecodeInteger(_result,"code");
				Hashtable _response = _result ["response"] as Hashtable;
				// Only the "access_token_expired" message triggers the expiry popup; any other
				// login failure is ignored here.
				if (ServiceManager.Instance.DecodeString(_response, "message").Equals("access_token_expired")) {
					HandleTokenExpired();
				}
			});
		}
		else
		{
			string _email = PlayerPrefs.GetString("emailAddress", string.Empty);
			string _pass = PlayerPrefs.GetString("password", string.Empty);

			if (string.IsNullOrEmpty(_email))
			{
				// With no stored guest, it generates credentials, registers without auto-login,
				// stores the credentials, then logs in.
				_email = Utils.GenerateLogin();
				_pass = Utils.GeneratePass();
				string _displayName = Localization.instance.Get("IDS_BTN_MENU_MAIN_GUESTACCOUNTNAME");
				Instance.RegisterGuest(_displayName, _email, _pass, "male", false, delegate(object sender, BooleanEventArgs e) {
					PlayerPrefs.SetString("emailAddress", _email);
					PlayerPrefs.SetString("password", _pass);
					LoginGuestToGame(_email, _pass, delegate {
                        // After that first login, the values under the plain "offline_experience"
                        // and "offline_tokens" keys are copied to keys suffixed with the new
                        // account id.
                        PlayerPrefs.SetInt("offline_experience" + ServiceManager.Instance.CurrentSession.AccountID, PlayerPrefs.GetInt("offline_experience", 0));
                        PlayerPrefs.SetInt("offline_tokens" + ServiceManager.Instance.CurrentSession.AccountID, PlayerPrefs.GetInt("offline_tokens", 0));
                    });
				}, delegate(object sender, PlayLiveEventArgs e) {
					ConnectionState = NetworkManagerState.NotConnected;
				});
			}
			else
			{
				LoginGuestToGame(_email, _pass);
			}
		}
	}

	/// <summary>
	/// Re-syncs after a login: loads profile data with the local picture and name, reloads the
	/// config, then fetches the server's profile section and reconciles the unlock and initialising
	/// keys. It then saves locally, uploads only the changed keys and reloads the tournament and
	/// the player's rank. Either fetch failing sets NotConnected, so MonitorConnection can start
	/// the reconnect again.
	/// </summary>
	void ReconnectProfile()
	{
		Instance.GetProfileData(delegate(ProfileDataEntity profileData) {
			ProfileManager.Instance.ReloadProfileConfigFile(profileData);
			
			Instance.GetHarryProfile(delegate(Hashtable additionalSection) {
				
				var keyValues = new List<KeyValue>();
				for (int i = (int)GameplayType.Classic; i <= (int)GameplayType.Intruder; i++)
				{
					for (int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++)
					{
						string _key = "unlockRank_" + ((Difficulty)j).ToString().ToLower() + "_" + ((GameplayType)i).ToString().ToLower();
						CheckForUpdate(additionalSection, keyValues, _key);
					}
				}
				for(int j = (int)Difficulty.Easy; j <= (int)Difficulty.Hard; j++) {
					string _key = "unlockRank_TV_" + ((Difficulty)j).ToString().ToLower();
					CheckForUpdate(additionalSection, keyValues, _key);
				}
				
				foreach (string _key in GameGlobals.keysInitialising) {
					CheckForUpdate(additionalSection, keyValues, _key);
				}
				
				ProfileManager.Instance.SaveProfileConfigWithAdditionalSections();
				if (keyValues.Count > 0) {
					ProfileManager.Instance.UpdateProfileKeyValues(keyValues.ToArray(), delegate(bool _result) {
					});
				}
				Instance.GetTournament(delegate(TournamentEntity _runningTournament) {
					Instance.CurrentlyRunningTournament = _runningTournament;
					
					if (Instance.CurrentlyRunningTournament != null)
					{
						Instance.GetMyTournamentRank(delegate(int _myRank) {
							Instance.CurrentlyRunningTournament.LeaderboardRank = _myRank;
						});
					}
				});
			}, delegate() {
				ConnectionState = NetworkManagerState.NotConnected;
			});
		}, delegate() {
			ConnectionState = NetworkManagerState.NotConnected;
		}, true);

	}

	/// <summary>
	/// Merge rule where true wins. A key missing on the server, or false there but true locally, is
	/// queued for upload from the local value. A key true on the server sets the local value to
	/// true, and false on both sides does nothing.
	/// </summary>
	void CheckForUpdate(Hashtable serverValues, List<KeyValue> listToUpdate, string key) {
		if (!serverValues.ContainsKey(key)) {
			listToUpdate.Add(new KeyValue(key, ProfileManager.Instance.ProfileHashtable[key].ToString()));
		} else if (!ServiceManager.Instance.DecodeBool(serverValues, key) && ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, key)) {
			listToUpdate.Add(new KeyValue(key, ProfileManager.Instance.ProfileHashtable[key].ToString()));
		} else if ( ServiceManager.Instance.DecodeBool(serverValues, key) ) {
			ProfileManager.Instance.ProfileHashtable[key] = true;
		}
	}

	/// <summary>
	/// Logs in without chaining; the optional callback runs before ReconnectProfile starts. A
	/// failure sets NotConnected.
	/// </summary>
	void LoginGuestToGame(string email, string pass, Action callback = null) {
		Instance.LoginAsGuest(email, pass, false, delegate(object sender, SessionEventArgs e) {
			if (callback != null) {
				callback();
			}
			ReconnectProfile();
		}, delegate(object sender, PlayLiveEventArgs e) {
			ConnectionState = NetworkManagerState.NotConnected;
		});
	}

	/// <summary>
	/// Shows the session-lost popup. Only when it closes are the provider and guest credentials
	/// cleared and Initialiser loaded, so the next start begins without a stored login.
	/// </summary>
	private void HandleTokenExpired() {
		PopupManager.Instance.GetPopup<InformPopup>().FillUp(Helpers.LocalizePattern("IDS_TXT_POPUP_SESSION_LOST_TITLE"), Helpers.LocalizePattern("IDS_BTN_POPUP_TOKEN_EXPIRED"), Helpers.LocalizePattern("IDS_BTN_POPUP_TOURNAMENT_DEVICE_SECURITY_CLOSE"), string.Empty, true);
		PopupManager.Instance.ShowPopup<InformPopup>(delegate {
			Utils.LogError("Token expired");
			Utils.LogError("Log in as guest");
			PlayerPrefs.SetString("evmeria_access_token", string.Empty);
			PlayerPrefs.SetString("evmeria_user_id", string.Empty);
			PlayerPrefs.SetString("emailAddress", string.Empty);
			PlayerPrefs.SetString("password", string.Empty);
			PlayerPrefs.SetInt("is_first_launch", 0);
			Application.LoadLevel("Initialiser");
		});
	}
}
