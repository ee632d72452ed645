using UnityEngine;

/// <summary>
/// The component of a row of the social lists (the view "prefabs/tmpSocialItem"); it keeps the
/// length that the row was laid out to, the clip width of its panel.
/// </summary>
public class tmpSocialItem : MonoBehaviour
{
	private float m_itemLength;

	public float ItemLength
	{
		get { return m_itemLength; }
		set { m_itemLength = value; }
	}
}
