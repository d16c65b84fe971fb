namespace MeldeRio {

	public enum ScorePlatforms {
		GooglePlay,
		Selrinia
	}

	/// <summary>
	/// Only Int leaderboards take int and float scores.
	/// </summary>
	public enum LeaderboardScoreFormats {
		Int
	}

	public enum LeaderboardSortOrders {
		Ascending,
		Descending
	}

	/// <summary>
	/// The unit a TimeSpan score is reported in; None drops the score.
	/// </summary>
	public enum LeaderboardScoreTimeFormats {
		None,
		Minutes,
		Seconds,
		Centiseconds,
		Milliseconds
	}
}
