// ProGamesKit sprites: frames listed in sprite sheets (name and pixel size) and sprites placed in the world. Nothing is drawn here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProGamesKit.Sprite
{
	public class SpriteFrame
	{
		public string name;
		public int pixelWidth;
		public int pixelHeight;
	}

	// A sheet is a text file under Resources/SpriteSheets: one frame a line, "name width height"
	public class SpriteSheet
	{
		const int placeholderSize = 64;
		static Dictionary<string, SpriteSheet> sheets = new Dictionary<string, SpriteSheet>();
		Dictionary<string, SpriteFrame> frames = new Dictionary<string, SpriteFrame>();

		public static SpriteSheet FindSheet(string name)
		{
			SpriteSheet sheet;
			if (!sheets.TryGetValue(name, out sheet))
			{
				TextAsset text = Resources.Load("SpriteSheets/" + name, typeof(TextAsset)) as TextAsset;
				if (text == null)
				{
					throw new ArgumentException("No sprite sheet \"" + name + "\"");
				}
				sheet = new SpriteSheet();
				foreach (string[] f in text.text.Split('\n').Select(l => l.Split(' ')).Where(f => f.Length == 3))
				{
					sheet.frames[f[0]] = new SpriteFrame { name = f[0], pixelWidth = int.Parse(f[1]), pixelHeight = int.Parse(f[2]) };
				}
				sheets[name] = sheet;
			}
			return sheet;
		}

		// From any sheet; a frame no sheet holds is a blank placeholder
		public static SpriteFrame FindFrame(string name)
		{
			foreach (UnityEngine.Object o in Resources.LoadAll("SpriteSheets", typeof(TextAsset)))
			{
				SpriteFrame frame;
				if (FindSheet(o.name).frames.TryGetValue(name ?? string.Empty, out frame))
				{
					return frame;
				}
			}
			return new SpriteFrame { name = name, pixelWidth = placeholderSize, pixelHeight = placeholderSize };
		}
	}

	public class WorldSprite : MonoBehaviour
	{
		public Vector2 size = new Vector2(1, 1);
		public bool hidden;

		public SpriteFrame Sprite { get; private set; }

		public void Create(string frameName)
		{
			Sprite = SpriteSheet.FindFrame(frameName);
			hidden = false;
		}

		public void Hide() { hidden = true; }
	}
}
