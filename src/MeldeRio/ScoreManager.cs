/*
 * Keeps local achievement and leaderboard records and reports them through Unity's Social API,
 * with Google Play Games as the main platform, optionally passing each report through a web
 * service at BaseServiceUrl first. Reports go through two FIFO queues: enqueuing starts a send
 * only when that queue's waiting flag is clear, and the send's callback dequeues the head and
 * starts the next. StartScoreManager creates the instance if needed and calls Init, which loads
 * stored achievement data and signs in. SetUserId supplies the id for the web service and
 * downloads server progress, which server achievement reports wait for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GooglePlayGames;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

namespace MeldeRio {

	public class ScoreManager : SingletonMonoBehaviour<ScoreManager> {

		public string BaseServiceUrl;

		public List<AchievementStore> Achievements = new List<AchievementStore>();
		public List<LeaderboardStore> Leaderboards = new List<LeaderboardStore>();

		MeldeRioUi _meldeRioUi;
		/// <summary>
		/// True while an achievement report is in flight; QueueAchievementUpdate sets it and
		/// ReportAchievementCallback clears it when the queue empties or a send fails.
		/// </summary>
		bool _achievementWaitingComplete;
		bool _scoreWaitingComplete;
		string _userId;
		bool _achievementsDownloaded = false;
		/// <summary>
		/// Set to GooglePlay in Init; selects which ScoreIds entry is used for Social calls, while
		/// web service calls use the Selrinia entry.
		/// </summary>
		ScorePlatforms _mainPlatform;
		readonly Queue<AchievementStore> _achievementQueue = new Queue<AchievementStore>();
		readonly Queue<LeaderboardStore> _leaderboardQueue = new Queue<LeaderboardStore>();

		public static void StartScoreManager() {
			// Creates the instance only when none exists, from a Resources prefab named
			// ScoreManager kept across scene loads; Init then runs on every call.
			if(DoesInstanceExist() == null) {
				GameObject prefabStart = Resources.Load<GameObject>("ScoreManager");
				if(prefabStart != null) {
					GameObject scoreManager = Instantiate(prefabStart);
					scoreManager.name = "ScoreManager";
					SetSingletonAutoCreate(scoreManager);
					DontDestroyOnLoad(scoreManager);
				}
			}

			Instance.Init();
		}

		public void Init() {
			// The first child, if any, is expected to carry the MeldeRioUi that ShowAchievementsUi
			// prefers over the platform UI.
			if(transform.childCount > 0) {
				_meldeRioUi = transform.GetChild(0).GetComponent<MeldeRioUi>();
				_meldeRioUi.TransitionOut(false);
			}
			
			PlayGamesPlatform.Activate();
			_mainPlatform = ScorePlatforms.GooglePlay;

			// Local progress is loaded before sign-in so platform values arriving later can be
			// compared with it in UpdateAchievement.
			foreach(AchievementStore item in Achievements) {
				item.LoadData();
			}

			Social.localUser.Authenticate(AuthenticateCallback);
		}

		public void SetUserId(string userId) {
			_userId = userId;
			// Server progress is fetched only when a service URL is set; server achievement
			// reports wait for this download to finish.
			if(!string.IsNullOrEmpty(BaseServiceUrl)) {
				StartCoroutine(DownloadAchievementList());
			}
		}

		void OnApplicationQuit() {
			SaveData();
		}

		#region Data

		public void SaveData() {
			foreach(AchievementStore item in Achievements) {
				item.SaveData();
			}

			PlayerPrefs.Save();
		}

		public void Reset() {
			_achievementQueue.Clear();
			_leaderboardQueue.Clear();

			Achievements.Clear();
			Leaderboards.Clear();
		}

		#endregion

		#region Report Scores

		public void ShowLeaderboardsUi() {
			// When not signed in this starts authentication instead; it does not open the UI once
			// sign-in completes.
			if(Social.localUser.authenticated) {
				Social.ShowLeaderboardUI();
			} else {
				Social.localUser.Authenticate(AuthenticateCallback);
			}
		}

		/// <summary>
		/// Stores the value unchanged, with no format check, unlike the int and float overloads.
		/// </summary>
		public void ReportScore(string id, long score) {
			LeaderboardStore leaderboard = GetLeaderboard(id);
			if(leaderboard == null) {
				return;
			}

			leaderboard.Score = score;
			QueueLeaderboardUpdate(leaderboard);
		}

		public void ReportScore(string id, int score) {
			LeaderboardStore leaderboard = GetLeaderboard(id);
			if(leaderboard == null) {
				return;
			}

			// Whole numbers are scaled by ten to the number of decimal places; for example 42 with
			// 2 places is stored as 4200.
			if(leaderboard.ScoreFormat != LeaderboardScoreFormats.Int) {
				return;
			}

			leaderboard.Score = (long)(score * Math.Pow(10, leaderboard.ScoreFormatDecimalPlaces));
			QueueLeaderboardUpdate(leaderboard);
		}

		public void ReportScore(string id, float score) {
			LeaderboardStore leaderboard = GetLeaderboard(id);
			if(leaderboard == null) {
				return;
			}

			if(leaderboard.ScoreFormat != LeaderboardScoreFormats.Int) {
				return;
			}

			// Scaled, then rounded to a whole number. For example, 2.5 with 1 decimal place becomes
			// 25, and 0.29 with 2 becomes 29.
			leaderboard.Score = (long)Math.Round(score * Math.Pow(10, leaderboard.ScoreFormatDecimalPlaces));
			QueueLeaderboardUpdate(leaderboard);
		}

		public void ReportScore(string id, TimeSpan score) {
			LeaderboardStore leaderboard = GetLeaderboard(id);
			if(leaderboard == null) {
				return;
			}

			long finalScore;
			// The unit comes from the main platform's score id. For example 1 minute 2.345 seconds
			// gives 1 in minutes, 62 in seconds, 6234 in centiseconds and 62345 in milliseconds;
			// any other unit returns without queuing.
			LeaderboardScoreId scoreId = leaderboard.ScoreIds.Find(s => s.Platform == _mainPlatform);
			switch(scoreId.TimeFormat) {
				case LeaderboardScoreTimeFormats.Minutes:
					finalScore = (long)score.TotalMinutes;
					break;
				case LeaderboardScoreTimeFormats.Seconds:
					finalScore = (long)score.TotalSeconds;
					break;
				case LeaderboardScoreTimeFormats.Centiseconds:
					finalScore = (long)(score.TotalMilliseconds / 10);
					break;
				case LeaderboardScoreTimeFormats.Milliseconds:
					finalScore = (long)score.TotalMilliseconds;
					break;
				default:
					return;
			}

			leaderboard.Score = finalScore;
			QueueLeaderboardUpdate(leaderboard);
		}

		public LeaderboardStore GetLeaderboard(string id) {
			return Leaderboards.FirstOrDefault(l => l.Id == id);
		}

		public void QueueLeaderboardUpdate(LeaderboardStore leaderboard) {
			// The store object itself is queued, so the value sent is whatever Score holds when
			// its turn comes, and a store queued twice sends that value twice.
			_leaderboardQueue.Enqueue(leaderboard);
			if(!_scoreWaitingComplete) {
				_scoreWaitingComplete = true;
				StartCoroutine(ReportScoreToServer(_leaderboardQueue.Peek(), ReportScoreCallback));
			}
		}

		/// <summary>
		/// Without a service URL this goes straight to the platform. Otherwise the platform report
		/// follows only a reply whose error object has code 0; a failed request, a reply with no
		/// error object, or a nonzero code ends with a failed callback.
		/// </summary>
		IEnumerator ReportScoreToServer(LeaderboardStore leaderboard, Action<bool, string> callback) {
			if(string.IsNullOrEmpty(BaseServiceUrl)) {
				UpdateScore(leaderboard, callback);
			} else {
				string url = string.Format("{0}/scores/reportScore", BaseServiceUrl);
				WWWForm postForm = new WWWForm();
				postForm.AddField("user_id", _userId);
				LeaderboardScoreId scoreId = leaderboard.ScoreIds.Find(s => s.Platform == ScorePlatforms.Selrinia);
				postForm.AddField("leaderboard_id", scoreId.Id);
				postForm.AddField("score", leaderboard.Score.ToString());

				WWW www = new WWW(url, postForm);
				yield return www;
				
				if(!string.IsNullOrEmpty(www.error)) {
					callback(false, www.error);
					yield break;
				}

				ScoreResponse response = JsonUtility.FromJson<ScoreResponse>(www.text);

				if(response != null) {
					if(response.error != null) {
						if(response.error.code == 0) {
							UpdateScore(leaderboard, callback);
						} else {
							callback(false, response.error.message);
						}
					} else {
						callback(false, "error is null");
					}
				} else {
					callback(false, "response is null");
				}
			}
		}

		/// <summary>
		/// Reports to the main platform's leaderboard id; when not signed in it fails at once
		/// without a platform call.
		/// </summary>
		void UpdateScore(LeaderboardStore leaderboard, Action<bool, string> callback) {
			if(Social.localUser.authenticated) {
				LeaderboardScoreId scoreId = leaderboard.ScoreIds.Find(s => s.Platform == _mainPlatform);
				Social.ReportScore(leaderboard.Score, scoreId.Id, (success)=>{
					if(success) {
						callback(true, string.Empty);
					} else {
						callback(false, string.Empty);
					}
				});
			} else {
				callback(false, "Not Authenticated");
			}
		}

		#endregion

		#region Achievements

		/// <summary>
		/// Server progress only goes through UpdateAchievement. _achievementsDownloaded is set even
		/// when the reply has no response or the request fails, so waiting reports go on.
		/// </summary>
		IEnumerator DownloadAchievementList() {
			string url = string.Format("{0}/scores/getAchievements", BaseServiceUrl);
			WWWForm postForm = new WWWForm();
			postForm.AddField("user_id", _userId);

			WWW www = new WWW(url, postForm);
			yield return www;
			if(!string.IsNullOrEmpty(www.error)) {
				_achievementsDownloaded = true;
				yield break;
			}

			AchievementsResponse result = JsonUtility.FromJson<AchievementsResponse>(www.text);

			// A reply without a response object leaves local progress untouched; entries are
			// matched against any platform id and unknown ones skipped.
			if(result.response != null) {
				foreach(ServerAchievments item in result.response.achievements) {
					AchievementStore achievement = FindAchievement(item.achievement_id);
					if(achievement != null) {
						achievement.UpdateAchievement(item.percent_completed);
					}
				}
			}

			_achievementsDownloaded = true;
		}

		public int TotalAchievements {
			get {
				if(Achievements == null || Achievements.Count == 0) {
					return 0;
				}
				return Achievements.Count;
			}
		}

		public int AchievementsUnlocked {
			get {
				if(Achievements == null || Achievements.Count == 0) {
					return 0;
				}
				// Counts entries whose progress equals their CompletedAtValue.
				return Achievements.Count(item => item.IsComplete());
			}
		}

		public void ShowAchievementsUi() {
			// The in-game UI found in Init takes precedence; without it, a user who is not signed
			// in gets a sign-in attempt instead of the platform UI.
			if(_meldeRioUi != null) {
				_meldeRioUi.ShowAchievements();
			} else if(Social.localUser.authenticated) {
				Social.ShowAchievementsUI();
			} else {
				Social.localUser.Authenticate(AuthenticateCallback);
			}
		}

		public void IncrementAchievement(string id) {
			AchievementStore achievement = GetAchievement(id);
			if(achievement == null) {
				return;
			}
			achievement.Increment();
		}

		public void IncrementAchievement(string id, int amount) {
			AchievementStore achievement = GetAchievement(id);
			if(achievement == null) {
				return;
			}
			achievement.Increment(amount);
		}

		public void SetAchievment(string id, int amount) {
			AchievementStore achievement = GetAchievement(id);
			if(achievement == null) {
				return;
			}
			achievement.Set(amount);
		}

		public List<AchievementStore> GetAchievements() {
			// Returns a new list, so adding or removing entries in it leaves Achievements
			// unchanged, though the entries themselves are shared.
			return Achievements.ToList();
		}

		public AchievementStore GetAchievement(string id) {
			// Matches the store's own Id, while FindAchievement matches platform ids in ScoreIds.
			return Achievements.FirstOrDefault(a => a.Id == id);
		}

		public void QueueAchievementUpdate(AchievementStore achievement) {
			_achievementQueue.Enqueue(achievement);
			if(!_achievementWaitingComplete) {
				_achievementWaitingComplete = true;

				// Without a service URL the platform call starts directly; when not signed in its
				// callback runs at once and drops the entry.
				if(string.IsNullOrEmpty(BaseServiceUrl)) {
					ReportAchievement(_achievementQueue.Peek(), ReportAchievementCallback);
				} else {
					StartCoroutine(ReportAchievementToServer(_achievementQueue.Peek(), ReportAchievementCallback));
				}
			}
		}

		private void ReportAchievement(AchievementStore achievement, Action<bool, string> callback) {
			if(Social.localUser.authenticated) {
				BaseScoreId scoreId = achievement.ScoreIds.Find(s => s.Platform == _mainPlatform);
				Social.ReportProgress(scoreId.Id, achievement.PercentageComplete(), (success)=>{
					callback(success, string.Empty);
				});
			} else {
				callback(false, "Not authenticated");
			}
		}

		IEnumerator ReportAchievementToServer(AchievementStore achievement, Action<bool, string> callback) {
			if(string.IsNullOrEmpty(BaseServiceUrl)) {
				ReportAchievement(achievement, callback);
			} else {
				// Polls every tenth of a second until DownloadAchievementList has finished, which
				// happens only after SetUserId has started it.
				while(!_achievementsDownloaded) {
					yield return new WaitForSeconds(0.1f);
				}

				string url = string.Format("{0}/scores/reportAchievement", BaseServiceUrl);
				WWWForm postForm = new WWWForm();
				postForm.AddField("user_id", _userId);
				BaseScoreId scoreId = achievement.ScoreIds.Find(s => s.Platform == ScorePlatforms.Selrinia);
				postForm.AddField("achievement_id", scoreId.Id);
				// Sends the percentage as a double string; for example 3 of 4 is sent as 75.
				postForm.AddField("percent_complete", achievement.PercentageComplete().ToString());
				WWW www = new WWW(url, postForm);
				yield return www;
				if(!string.IsNullOrEmpty(www.error)) {
					callback(false, www.error);
					yield break;
				}

				ScoreResponse response = JsonUtility.FromJson<ScoreResponse>(www.text);

				if(response != null) {
					if(response.error != null) {
						if(response.error.code == 0) {
							ReportAchievement(achievement, callback);
						} else {
							callback(false, response.error.message);
						}
					} else {
						callback(false, "error is null");
					}
				} else {
					callback(false, "response is null");
				}
			}
		}
		
		private AchievementStore FindAchievement(string achievementId) {
			return Achievements.FirstOrDefault(achievement => achievement.ScoreIds.Any(a => a.Id == achievementId));
		}

		#endregion

		#region Callbacks

		private void ReportScoreCallback(bool success, string errorMessage) {
			if(success) {
				// On success the head is removed and the next queued store, if any, is sent
				// through the same path.
				_leaderboardQueue.Dequeue();
				if(_leaderboardQueue.Count > 0) {
					LeaderboardStore leaderboard = _leaderboardQueue.Peek();
					StartCoroutine(ReportScoreToServer(leaderboard, ReportScoreCallback));
				} else {
					_scoreWaitingComplete = false;
				}
			} else {
				// On failure the head is dropped and the chain stops; remaining entries are sent
				// only when a later update is queued and restarts from the head.
				_scoreWaitingComplete = false;
				_leaderboardQueue.Dequeue();
			}
		}

		private void ReportAchievementCallback(bool success, string errorMessage) {
			if(success) {
				_achievementQueue.Dequeue();
				if(_achievementQueue.Count > 0) {
					AchievementStore achievement = _achievementQueue.Peek();

					if(string.IsNullOrEmpty(BaseServiceUrl)) {
						ReportAchievement(achievement, ReportAchievementCallback);
					} else {
						StartCoroutine(ReportAchievementToServer(achievement, ReportAchievementCallback));
					}
				} else {
					_achievementWaitingComplete = false;
				}
			} else {
				// As with scores, a failure drops the head and leaves the rest until the next
				// queued update.
				_achievementWaitingComplete = false;
				_achievementQueue.Dequeue();
			}
		}

		void AuthenticateCallback(bool success) {
			// Both loads run only after a successful sign-in; a failed sign-in changes nothing
			// here.
			if(success) {
				Social.LoadAchievements(LoadAchievmentsCallback);
				Social.LoadAchievementDescriptions(LoadAchievementDescriptionsCallback);
			}
		}

		private void LoadAchievmentsCallback(IAchievement[] achievements) {
			foreach(IAchievement item in achievements) {
				AchievementStore achievement = FindAchievement(item.id);
				if(achievement != null) {
					// Raises local progress when the platform is ahead, or queues a report of
					// local progress when it is behind.
					achievement.UpdateAchievement(item.percentCompleted);
				}
			}
		}

		private void LoadAchievementDescriptionsCallback(IAchievementDescription[] achievements) {
			foreach(IAchievementDescription achievementDescription in achievements) {
				AchievementStore achievement = FindAchievement(achievementDescription.id);
				if(achievement != null) {
					// Platform text replaces the local strings, which are stored with the next
					// SaveData.
					achievement.Title = achievementDescription.title;
					achievement.AchievedDescription = achievementDescription.achievedDescription;
					achievement.UnachievedDescription = achievementDescription.unachievedDescription;
				}
			}
		}

		#endregion
	}

}
