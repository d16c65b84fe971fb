/*
 * Holds the serializable records ScoreManager works on: leaderboard and achievement entries with
 * their per-platform ids, and the shapes of web service replies that JsonUtility fills by field
 * name. An achievement keeps an integer count up to CompletedAtValue and persists it with its text
 * in PlayerPrefs under keys built from Id. After each local change it saves and queues itself with
 * ScoreManager for reporting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MeldeRio {

	[System.Serializable]
	public class LeaderboardStore {
		public string Id;
		public string Title;
		/// <summary>
		/// Holds the value to report, already scaled or converted to the leaderboard's unit by
		/// ScoreManager.ReportScore.
		/// </summary>
		public long Score;
		public LeaderboardScoreFormats ScoreFormat;
		public int ScoreFormatDecimalPlaces;
		public LeaderboardSortOrders SortOrder;
		
		// Editor specific//
		public bool PlatformFoldout;

		public List<LeaderboardScoreId> ScoreIds = new List<LeaderboardScoreId>();
	}

	[System.Serializable]
	public class AchievementStore {
		public string Id;
		public string Title;
		public string AchievedDescription;
		public string UnachievedDescription;
		public int CompletedAtValue;
		public Sprite UnachievedSprite;
		public Sprite AchievedSprite;
		public bool HiddenAchievement;
		
		// Editor specific//
		public bool PlatformFoldout;

		[SerializeField]
		int _completed;
		public List<BaseScoreId> ScoreIds = new List<BaseScoreId>();

		public AchievementStore() {
			Id = string.Empty;
			_completed = 0;
			CompletedAtValue = 0;

			Title = string.Empty;
			AchievedDescription = string.Empty;
			UnachievedDescription = string.Empty;
		}

		public AchievementStore(string id, int max = 1) {
			Id = id;
			_completed =  0;
			CompletedAtValue = max;

			Title = string.Empty;
			AchievedDescription = string.Empty;
			UnachievedDescription = string.Empty;

			// Stored values for this Id replace the defaults just set; the parameterless
			// constructor does not load, and ScoreManager.Init loads each entry instead.
			LoadData();
		}

		public double PercentageComplete() {
			// For example 3 of 4 gives 75.
			return _completed / (double)CompletedAtValue * 100;
		}

		public void UpdateAchievement(double completion) {
			// A higher incoming percentage is turned back into a truncated count, for example 60
			// with a maximum of 4 gives 2, and is neither saved nor reported. A lower one queues a
			// report of local progress, and an equal one does nothing.
			if(completion > _completed/(double)CompletedAtValue*100) {
				_completed = (int)(completion * CompletedAtValue /100);
			} else if(completion < _completed/(double)CompletedAtValue*100) {
				UpdateRemote();
			}
		}

		public void Set(int amount) {
			if(_completed == amount) {
				return;
			}
			
			// A finished achievement is never changed; otherwise the amount is capped at the
			// maximum and may also lower progress.
			if(_completed == CompletedAtValue) {
				return;
			}
			
			_completed = System.Math.Min(amount, CompletedAtValue);
			SaveData();
			UpdateRemote();
		}

		public void Increment() {
			if(_completed == CompletedAtValue) {
				return;
			}
			
			_completed += 1;
			SaveData();
			UpdateRemote();
		}

		public void Increment(int amount) {
			if(_completed == CompletedAtValue) {
				return;
			}

			// Capped at the maximum, for example 3 of 5 plus 4 gives 5.
			_completed = System.Math.Min(_completed + amount, CompletedAtValue);
			SaveData();
			UpdateRemote();
		}

		public bool IsComplete() {
			return _completed == CompletedAtValue;
		}

		#region Data Store

		public void LoadData() {
			// Keys have the form AC_{Id}_Completed and so on; missing keys give 0 or an empty
			// string.
			_completed = PlayerPrefs.GetInt(string.Format("AC_{0}_Completed", Id),0);
			Title = PlayerPrefs.GetString(string.Format("AC_{0}_Title", Id),string.Empty);
			AchievedDescription = PlayerPrefs.GetString(string.Format("AC_{0}_AchievedDescription", Id),string.Empty);
			UnachievedDescription = PlayerPrefs.GetString(string.Format("AC_{0}_UnachievedDescription", Id),string.Empty);
		}

		public void SaveData() {
			// Only sets values; ScoreManager.SaveData calls PlayerPrefs.Save to write them out.
			PlayerPrefs.SetInt(string.Format("AC_{0}_Completed", Id), _completed);
			PlayerPrefs.SetString(string.Format("AC_{0}_Title", Id), Title);
			PlayerPrefs.SetString(string.Format("AC_{0}_AchievedDescription", Id), AchievedDescription);
			PlayerPrefs.SetString(string.Format("AC_{0}_UnachievedDescription", Id), UnachievedDescription);
		}

		#endregion

		private void UpdateRemote() {
			ScoreManager.Instance.QueueAchievementUpdate(this);
		}

	}

	public class ScoreContainer {
		public string id;
		public GameObject Prefab;
		public RectTransform Parent;
	}

	[System.Serializable]
	public class BaseScoreId {
		public ScorePlatforms Platform;
		public string Id;
	}

	[System.Serializable]
	public class LeaderboardScoreId : BaseScoreId {
		public LeaderboardScoreTimeFormats TimeFormat;
	}

	#region Webservice Response Objects

	[System.Serializable]
	public class AchievementsResponse {
		public AchievementsResponseDetail response;
		public ErrorResponse error;
	}

	[System.Serializable]
	public class AchievementsResponseDetail {
		public List<ServerAchievments> achievements;
	}

	[System.Serializable]
	public class ServerAchievments {
		public string achievement_id;
		public double percent_completed;
	}

	[System.Serializable]
	public class ErrorResponse {
		/// <summary>
		/// ScoreManager treats code 0 as success and otherwise passes message on as the failure
		/// text.
		/// </summary>
		public int code;
		public string message;
	}

	[System.Serializable]
	public class ScoreResponse {
		public ErrorResponse error;
	}

	#endregion
}
