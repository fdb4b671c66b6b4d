// Stand-in for the Unity engine's audio device (AudioClip, AudioSource): nothing is heard; a source records what it was asked to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] bool m_Mute;
		[SerializeField] float m_Pitch = 1;
		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		[field: NonSerialized] public bool isPlaying { get; private set; }
		// Every clip started on this source (Play and PlayOneShot), in order.
		[field: NonSerialized] public List<AudioClip> Played { get; } = new List<AudioClip>();

		bool CanPlay()
		{
			if (enabled && gameObject.activeInHierarchy) return true;
			Debug.LogWarning("Can not play a disabled audio source");
			return false;
		}

		public void Play()
		{
			if (!CanPlay() || m_Clip == null) return;
			isPlaying = true;
			Played.Add(m_Clip);
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (CanPlay() && clip != null) Played.Add(clip);
		}

		public void Stop() { isPlaying = false; }
	}
}
