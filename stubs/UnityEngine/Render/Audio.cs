// Stand-in for the game engine (UnityEngine): audio plays nothing but keeps its state (a source plays for its clip's length)
namespace UnityEngine
{
	public sealed partial class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			// Create ignores _3D and stream here, whereas Unity uses them to make the clip
			// positional and to stream it.
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public sealed partial class AudioListener : Behaviour { }

	public sealed partial class AudioSource : Behaviour
	{
		AudioClip m_clip;
		bool m_playing;
		float m_startTime, m_startOffset;
		public float volume = 1f;
		public float pitch = 1f;
		public float panLevel = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;

		public AudioClip clip { get { return m_clip; } set { if (m_clip != value) { m_clip = value; m_playing = false; m_startOffset = 0f; } } }
		float Length { get { return m_clip != null ? m_clip.length : 0f; } }
		float Elapsed { get { return m_startOffset + (Time.time - m_startTime) * Mathf.Abs(pitch); } }
		public bool isPlaying { get { return m_playing && (loop ? Length > 0f : Elapsed < Length); } }
		public float time
		{
			get
			{
				if (!m_playing) return m_startOffset;
				float e = Elapsed, len = Length;
				return len <= 0f ? 0f : loop ? e % len : Mathf.Min(e, len);
			}
			set { m_startOffset = Mathf.Max(0f, value); m_startTime = Time.time; }
		}

		public void Play()
		{
			if (m_clip == null) return;
			if (m_playing || m_startOffset >= Length) m_startOffset = 0f;
			m_playing = true; m_startTime = Time.time;
		}
		public void Stop() { m_playing = false; m_startOffset = 0f; }
		public void Pause() { if (!m_playing) return; m_startOffset = time; m_playing = false; }
		// A one-shot mixes over the current sound and changes nothing of it.
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		internal override void RefreshLive()
		{
			bool was = m_live;
			base.RefreshLive();
			if (!was && m_live && playOnAwake && m_clip != null) Play();
			else if (was && !m_live) Stop();
		}
	}
}
