using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace MeldeRio {

	/// <summary>
	/// In-game achievements panel, found by ScoreManager on its first child. Lists every
	/// achievement with its progress, one line each.
	/// </summary>
	public class MeldeRioUi : MonoBehaviour {

		public GameObject Panel;
		public Text List;

		/// <summary>
		/// Hides the panel; there is no animation, so animated changes nothing.
		/// </summary>
		public void TransitionOut(bool animated) {
			Panel.SetActive(false);
		}

		/// <summary>
		/// An achievement whose title has not arrived from the platform yet shows its Id. The
		/// percentage is truncated once the division's last digits are rounded off, so 29 of 100
		/// shows 29% and an unfinished one never shows 100%.
		/// </summary>
		public void ShowAchievements() {
			StringBuilder lines = new StringBuilder();
			foreach(AchievementStore achievement in ScoreManager.Instance.GetAchievements()) {
				string title = string.IsNullOrEmpty(achievement.Title) ? achievement.Id : achievement.Title;
				if(lines.Length > 0) {
					lines.Append('\n');
				}
				lines.AppendFormat("{0} {1}%", title, (int)System.Math.Round(achievement.PercentageComplete(), 6));
			}

			List.text = lines.ToString();
			Panel.SetActive(true);
		}
	}
}
