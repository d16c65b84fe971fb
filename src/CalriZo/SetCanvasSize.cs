/*
 * Each frame this fits PageContent to the screen's safe area by turning the safe-area pixel
 * rectangle into anchors between 0 and 1. A separate static check compares the device model with
 * two fixed strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalriZo
{
	public class SetCanvasSize : MonoBehaviour
	{
		public RectTransform PageContent;

		protected virtual void Update()
		{
			SetCanvasBounds (PageContent);
		}

		public static void SetCanvasBounds(RectTransform rectTransform)
		{

			Rect safeArea = Screen.safeArea;
			Vector2 anchorMin = safeArea.position;
			Vector2 anchorMax = safeArea.position + safeArea.size;
			// Dividing by screen size normalizes pixels to anchor space; a safe area starting at x
			// 44 on an 812-pixel-wide screen gives anchorMin.x of about 0.054.
			anchorMin.x /= Screen.width;
			anchorMin.y /= Screen.height;
			anchorMax.x /= Screen.width;
			anchorMax.y /= Screen.height;
			rectTransform.anchorMin = anchorMin;
			rectTransform.anchorMax = anchorMax;

		}

		public static bool IsiPhoneX()
		{

			return (SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6");

		}

	}
}
