using UnityEngine;

/// <summary>
/// One floating damage (or heal, or miss) text over a character, with an optional skill icon.
/// The character moves it up, scales and fades it each frame and places its container: on the
/// HUD for the player, in the world under the game's damage root for everyone else.
/// </summary>
internal class CDamageText
{
	/// <summary>
	/// The scale when the text appears, and how much it grows by the end of its rise. The
	/// player's texts are drawn on the HUD at twice their scale, so they start smaller.
	/// </summary>
	internal readonly float DAMAGE_INFO_START_SCALE;
	internal readonly float DAMAGE_INFO_END_SCALE_DIFF;

	private float m_x;
	private float m_y;
	private float m_z;
	private float m_scale;
	private Color m_colour;
	private int m_casterID;
	private int m_damageID;
	private GameObject m_damageContainer;
	private UILabel m_textObject;
	private UISprite m_iconObject;

	/// <param name="texName">The skill icon shown beside the text, or null for none.</param>
	internal CDamageText(string theText, float x, float y, float z, Color colour, int casterID, int damageID, CGame game, string texName, CCharacter.CHARACTER_TYPE characterType, Vector3 characterPos)
	{
		bool onHud = (characterType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER);
		if (onHud)
		{
			DAMAGE_INFO_START_SCALE = 0.5f;
			DAMAGE_INFO_END_SCALE_DIFF = 0.25f;
		}
		else
		{
			DAMAGE_INFO_START_SCALE = 1.0f;
			DAMAGE_INFO_END_SCALE_DIFF = 0.5f;
		}

		m_x = x;
		m_y = y;
		m_z = z;
		m_scale = DAMAGE_INFO_START_SCALE;
		m_colour = colour;
		m_casterID = casterID;
		m_damageID = damageID;

		m_damageContainer = new GameObject("Damage " + casterID + " " + damageID);
		GameObject parent = null;
		if (game != null)
		{
			if (onHud && game.m_hud != null)
			{
				parent = game.m_hud.m_Hud;
			}
			else
			{
				parent = game.DamageRoot;
			}
		}
		if (parent != null)
		{
			m_damageContainer.transform.parent = parent.transform;
			m_damageContainer.layer = parent.layer;
		}
		m_damageContainer.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// Placed where the character stands until it is first drawn.
		m_damageContainer.transform.localPosition = onHud ? new Vector3(x, y, z) : characterPos + new Vector3(x, y, z);

		GameObject textObject = new GameObject("lblDamage");
		textObject.transform.parent = m_damageContainer.transform;
		textObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		textObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		m_textObject = textObject.AddComponent<UILabel>();
		m_textObject.text = theText;
		m_textObject.color = colour;

		if (texName != null)
		{
			GameObject iconObject = new GameObject("imgIcon");
			iconObject.transform.parent = m_damageContainer.transform;
			iconObject.transform.localPosition = new Vector3(-1.0f, 0.0f, 0.0f);
			iconObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			m_iconObject = iconObject.AddComponent<UISprite>();
			m_iconObject.spriteName = texName;
			m_iconObject.color = new Color(1.0f, 1.0f, 1.0f, colour.a);
		}
	}

	internal float GetX()
	{
		return m_x;
	}

	internal float GetY()
	{
		return m_y;
	}

	internal void SetY(float y)
	{
		m_y = y;
	}

	internal float GetZ()
	{
		return m_z;
	}

	internal float GetScale()
	{
		return m_scale;
	}

	internal void SetScale(float scale)
	{
		m_scale = scale;
	}

	internal Color GetColour()
	{
		return m_colour;
	}

	internal void SetColour(Color colour)
	{
		m_colour = colour;
	}

	internal int GetCasterID()
	{
		return m_casterID;
	}

	internal int GetDamageID()
	{
		return m_damageID;
	}

	internal GameObject DamageContainer
	{
		get { return m_damageContainer; }
	}

	internal UILabel TextObject
	{
		get { return m_textObject; }
	}

	internal UISprite IconObject
	{
		get { return m_iconObject; }
	}

	/// <summary>
	/// The server took the damage back: the text is no longer shown. It keeps rising unseen
	/// until the character removes it.
	/// </summary>
	internal void CancelDamage(CController controller)
	{
		m_colour.a = 0.0f;
		if (m_textObject != null)
		{
			m_textObject.text = string.Empty;
			m_textObject.color = m_colour;
		}
		if (m_damageContainer != null)
		{
			m_damageContainer.SetActive(false);
		}
	}

	internal void Destroy()
	{
		if (m_damageContainer != null)
		{
			Object.Destroy(m_damageContainer);
		}
		m_damageContainer = null;
		m_textObject = null;
		m_iconObject = null;
	}
}
