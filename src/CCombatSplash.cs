using UnityEngine;

/// <summary>
/// A short-lived combat image (a hit splash) shown in the world near a character: it drifts by
/// its velocity, fades out over its duration and is then complete.
/// </summary>
internal class CCombatSplash
{
	private GameObject m_splashObject;
	private UITexture m_image;
	private Color m_colour;
	private Vector3 m_position;
	private Vector3 m_velocity;
	private double m_duration;
	private double m_elapsed;

	/// <param name="splashTexture">The resource path of the splash image.</param>
	/// <param name="velocity">World units per second.</param>
	internal CCombatSplash(string splashTexture, Color colour, Vector3 startPos, float scale, double duration, CGame game, Vector3 velocity)
	{
		m_colour = colour;
		m_position = startPos;
		m_velocity = velocity;
		m_duration = duration;
		m_elapsed = 0.0;

		m_splashObject = new GameObject("Splash " + splashTexture);
		if (game != null && game.DamageRoot != null)
		{
			m_splashObject.transform.parent = game.DamageRoot.transform;
			m_splashObject.layer = game.DamageRoot.layer;
		}
		m_splashObject.transform.localPosition = startPos;
		m_splashObject.transform.localScale = new Vector3(scale, scale, scale);
		if (game != null)
		{
			m_splashObject.transform.rotation = Quaternion.LookRotation(game.GetForwardVector());
		}

		m_image = m_splashObject.AddComponent<UITexture>();
		m_image.mainTexture = Resources.Load(splashTexture) as Texture2D;
		m_image.color = colour;
	}

	/// <param name="timeSinceLastUpdate">Seconds since the last update.</param>
	internal void Update(float timeSinceLastUpdate, CGame game)
	{
		m_elapsed += timeSinceLastUpdate;
		m_position += m_velocity * timeSinceLastUpdate;

		float remaining = 0.0f;
		if (m_duration > 0.0)
		{
			remaining = Mathf.Clamp01((float)(1.0 - m_elapsed / m_duration));
		}
		m_colour.a = remaining;

		if (m_splashObject != null)
		{
			m_splashObject.transform.localPosition = m_position;
			if (game != null)
			{
				m_splashObject.transform.rotation = Quaternion.LookRotation(game.GetForwardVector());
			}
		}
		if (m_image != null)
		{
			m_image.color = m_colour;
		}
	}

	internal bool Complete()
	{
		return m_elapsed >= m_duration;
	}

	internal void Destroy()
	{
		if (m_splashObject != null)
		{
			Object.Destroy(m_splashObject);
		}
		m_splashObject = null;
		m_image = null;
	}
}
