// ProGamesKit UI: screens (controllers) and the display elements: labels, numbers, meters, timers, race progress.
using UnityEngine;

namespace ProGamesKit.UI
{
	// A screen or dialog; the game's menus derive from it
	public class UIController : UIElement { }

	public class UILabel : UIElement { }

	// An effect played when a button is pressed; nothing is drawn here
	public class UIEffect : MonoBehaviour { }

	public class UINumericDisplay : UIElement
	{
		public int Value { set { TextValue = value.ToString(); } }
	}

	// Shows "value/max"
	public class UISegmentMeter : UIElement
	{
		public string spriteNameOn;

		public void SetValue(int value, int potential, int max)
		{
			TextValue = value + "/" + max;
		}
	}

	public class UITimeDisplay : UIElement
	{
		public float Time { set { TextValue = GetFormattedTime(value); } }

		// m:ss.hh
		public static string GetFormattedTime(float seconds)
		{
			int hundredths = Mathf.RoundToInt(Mathf.Max(0, seconds) * 100);
			return string.Format("{0}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
		}
	}

	// Shows how far along the track the player is, in percent, with the driver's head as its marker
	public class UIRaceProgressMeter : UIElement
	{
		float startX, finishX;

		public void SetRaceInfo(float raceLength, float startPosX, float finishPosX, float[] checkpoints, string driverSprite)
		{
			startX = startPosX;
			finishX = finishPosX > startPosX ? finishPosX : startPosX + raceLength;
			frameName = driverSprite;
			CreateFrameSprites(frameName);
		}

		public void SetPlayerProgress(float x)
		{
			TextValue = Mathf.RoundToInt(Mathf.Clamp01((x - startX) / (finishX - startX)) * 100) + "%";
		}
	}
}
