/*
 * Animates three global shader floats each frame: two gloss values that sweep from 1 down to 0 and
 * then pause 3 seconds, and a hue that cycles slowly from a random start.
 */
using UnityEngine;

public class GlobalShaders : MonoBehaviour
{
    [SerializeField]
    [Range(1f, 10f)]
    private float m_dragonShaderTimeSpeed = 3f;

    [SerializeField]
    [Range(1f, 10f)]
    private float m_greenShaderTimeSpeed = 3f;

    private float m_dragonTime;

    private float m_untilDragonTimeRepeat;

    private float m_greenTime;

    private float m_untilGreenTimeRepeat;

    private float m_slimeColorH;

	private void Start()
	{
        m_slimeColorH = UnityEngine.Random.Range(0f, 1f);
	}
	
	private void Update()
	{
		if (m_untilDragonTimeRepeat <= 0f)
		{
			// At the default speed of 3 a sweep takes about 1/3 second; reaching 1 resets the
			// value to 0 and starts the 3 second pause.
			m_dragonTime += Time.deltaTime * m_dragonShaderTimeSpeed;
			if (m_dragonTime >= 1f)
			{
				m_untilDragonTimeRepeat = 3f;
				m_dragonTime = 0f;
			}
			Shader.SetGlobalFloat("DragonGlossTime", 1f - m_dragonTime);
		}
		else
		{
			m_untilDragonTimeRepeat -= Time.deltaTime;
		}

        if (m_untilGreenTimeRepeat <= 0f)
        {
            m_greenTime += Time.deltaTime * m_greenShaderTimeSpeed;
            if (m_greenTime >= 1f)
            {
                m_untilGreenTimeRepeat = 3f;
                m_greenTime = 0f;
            }
            Shader.SetGlobalFloat("GreenGlossTime", 1f - m_greenTime);
        }
        else
        {
            m_untilGreenTimeRepeat -= Time.deltaTime;
        }

        // The hue advances 0.03 per second and wraps into [0,1), completing one full cycle about
        // every 33 seconds.
        m_slimeColorH = Mathf.Repeat(m_slimeColorH + Time.deltaTime * 0.03f, 1f);
        Shader.SetGlobalFloat("SlimeColorHue", m_slimeColorH);
    }
}
