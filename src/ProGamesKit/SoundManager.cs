// ProGamesKit: music and sound effects. Nothing is audible here: it keeps which music plays and logs what would sound.
using UnityEngine;

namespace ProGamesKit
{
	public class SoundManager
	{
		static SoundManager instance;
		bool musicEnabled = true;
		string music;
		string playing;

		public static SoundManager Instance { get { return instance ?? (instance = new SoundManager()); } }

		public bool SoundEnabled { get; set; } = true;

		// Off stops the music; on lets the next PlayMusic play
		public bool MusicEnabled
		{
			get { return musicEnabled; }
			set
			{
				musicEnabled = value;
				if (!value)
				{
					SetCurrent(null);
				}
			}
		}

		// Applies at once: stops the music, or starts the last requested music again
		public bool ForceMusicEnabled
		{
			set
			{
				musicEnabled = value;
				SetCurrent(value ? music : null);
			}
		}

		public void PlayMusic(string name)
		{
			music = name;
			SetCurrent(musicEnabled ? name : null);
		}

		public void StopMusic()
		{
			music = null;
			SetCurrent(null);
		}

		public void PlaySound(string name)
		{
			if (SoundEnabled)
			{
				Debug.Log("Sound " + name);
			}
		}

		void SetCurrent(string name)
		{
			if (playing != name)
			{
				playing = name;
				Debug.Log("Music " + (name ?? "off"));
			}
		}
	}
}
