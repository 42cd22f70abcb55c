/*
 * Parses a tournament from a hashtable. This includes a JSON string in "GameSpecificData", which
 * is unescaped and decoded with MiniJSON into image links and question strings. Each image URL is
 * stored under its file name and also starts a coroutine on ServiceManager.Instance.RequestScript
 * that fills GameGlobals' picture cache. LeaderboardRank keeps its prior value in
 * PreviousLeaderboardRank. Any parsing failure returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Tools;
using Assets.Scripts.GamePlay;


namespace Assets.Scripts.Network.Entities
{
	public class TournamentEntity
	{
		public string LeaderboardID;

		public int TournamentID;

		public DateTime StartTime;

		public DateTime EndTime;

        public DateTime ServerTime;
		
		public Dictionary<string, string> PicturesLinks;

		public List<string> Questions;
		
		public List<Score> LeaderboardScores;
		
		/// <summary>
		/// Both ranks start at int.MaxValue and keep that value until a rank is assigned.
		/// </summary>
		private int _previousLeaderboardRank = int.MaxValue;
		public int PreviousLeaderboardRank
		{
			get { return _previousLeaderboardRank; }
			private set { _previousLeaderboardRank = value; }
		}
		
		private int _leaderboardRank = int.MaxValue;
		public int LeaderboardRank
		{
			get { return _leaderboardRank; }
			set
			{
				// Each assignment first moves the current rank into PreviousLeaderboardRank. After
				// setting 5 and then 3, LeaderboardRank is 3 and PreviousLeaderboardRank is 5.
				PreviousLeaderboardRank = _leaderboardRank;
				_leaderboardRank = value;
			}
		}

		/// <summary>
		/// Creates an instance of TournamentEntity from its hashtable representation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static TournamentEntity CreateTournamentEntity(Hashtable data)
		{
			try
			{
				TournamentEntity ret = new TournamentEntity();

				ret.LeaderboardID = ServiceManager.Instance.DecodeString(data, "LeaderboardId");
				ret.TournamentID = ServiceManager.Instance.DecodeInteger(data, "ID");
				// DateTime.Parse uses the current culture. A string it cannot read throws, and the
				// method returns null.
				ret.StartTime = DateTime.Parse(ServiceManager.Instance.DecodeString(data, "StartTime"));
				ret.EndTime = DateTime.Parse(ServiceManager.Instance.DecodeString(data, "EndTime"));

				string gameSpecificData = ServiceManager.Instance.DecodeString(data, "GameSpecificData");

				// Three replacements, in this order, turn escaped quotes into plain quotes, reduce
				// escaped slashes to "/", and drop escaped CR-LF pairs, so that MiniJSON can
				// decode the string.
				gameSpecificData = gameSpecificData.Replace("\\\"", "\"");
				gameSpecificData = gameSpecificData.Replace("\\\\\\/", "/");
				gameSpecificData = gameSpecificData.Replace("\\\\r\\\\n", string.Empty);

				Hashtable gameSpecificDataAsTable = MiniJSON.JsonDecode(gameSpecificData) as Hashtable;

				ret.PicturesLinks = new Dictionary<string, string>();
				ArrayList picturesArray = gameSpecificDataAsTable["imageLinks"] as ArrayList;
				for (int j = 0; j < picturesArray.Count; ++j)
				{
					string urlToImage = picturesArray[j].ToString();
					// The key is the URL's last path segment without its extension: for
					// ".../img/cat.png" it is "cat". Two URLs with the same file name make Add
					// throw, and the whole parse returns null.
					string name = urlToImage.Substring(urlToImage.LastIndexOf('/') + 1);
					name = System.IO.Path.GetFileNameWithoutExtension(name);
					ret.PicturesLinks.Add(name, urlToImage);

					// The download is only started here and is not awaited, so the entity is
					// returned before its images arrive.
					ServiceManager.Instance.RequestScript.StartCoroutine(PreLoadImage(urlToImage));
				}

				ret.Questions = new List<string>();
				ArrayList questionsArray = gameSpecificDataAsTable["questions"] as ArrayList;
				for (int j = 0; j < questionsArray.Count; ++j)
				{
					ret.Questions.Add(questionsArray[j].ToString());
				}

				return ret;
			}
			catch(Exception e)
			{
				UnityEngine.Debug.LogException(e);
				Utils.Log(e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Calling GetSetCachedPicture with only the URL checks the cache. After a successful WWW
		/// download it is called again with the texture to store it. A download error leaves the
		/// cache unchanged.
		/// </summary>
		private static System.Collections.IEnumerator PreLoadImage(string url)
		{
			var picTex = GameGlobals.GetSetCachedPicture(url);
			if (picTex == null)
			{
				var loader = new UnityEngine.WWW(url);
				yield return loader;
				if (loader.error == null)
				{
					GameGlobals.GetSetCachedPicture(url, loader.texture);
				}
			}
		}
	}
}
