using UnityEngine;

/// <summary>
/// One sound of a SoundController, on its own GameObject with an AudioSource; Fade moves its
/// volume over time and may stop it at the end.
/// </summary>
public class Sound : MonoBehaviour
{
	public bool destroyonfinish = true;

	private bool m_fading = false;
	private float m_start, m_end, m_dur, m_time;
	private bool m_stop;

	public void Fade(float start, float end, float dur, bool stop)
	{
		m_start = start;
		m_end = end;
		m_dur = dur;
		m_stop = stop;
		m_time = 0f;
		m_fading = true;
		audio.volume = start;
	}

	void Update()
	{
		if (!m_fading)
			return;
		m_time += Time.deltaTime;
		if (m_time >= m_dur)
		{
			audio.volume = m_end;
			m_fading = false;
			if (m_stop)
				audio.Stop();
		}
		else
			audio.volume = m_start + (m_end - m_start) * m_time / m_dur;
	}
}
