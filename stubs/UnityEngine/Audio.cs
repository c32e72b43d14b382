// Stand-in for Unity's UnityEngine.AudioSource (no engine here): nothing is heard; a played clip counts as playing for its length in scaled time.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_Mute;
		float m_EndTime = -1f;
		float m_OneShotEnd = -1f;
		bool m_Looping;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = value < 0f ? 0f : value > 1f ? 1f : value; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public bool mute
		{
			get { return m_Mute; }
			set { m_Mute = value; }
		}

		public bool isPlaying { get { return m_Looping || Time.time < m_EndTime || Time.time < m_OneShotEnd; } }

		public void Play()
		{
			if (m_Clip == null)
				return;
			m_EndTime = Time.time + m_Clip.length;
			m_Looping = m_Loop;
		}

		public void Stop()
		{
			m_EndTime = -1f;
			m_OneShotEnd = -1f;
			m_Looping = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null && Time.time + clip.length > m_OneShotEnd)
				m_OneShotEnd = Time.time + clip.length;
		}
	}
}
