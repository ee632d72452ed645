using UnityEngine;

/// <summary>
/// A page that owns icons. The icon's input (press, release, drag, click) is passed on to it, and
/// it gives the icons their background material and the atlas that holds a sprite.
/// </summary>
public interface IIconProcessor
{
	void IconPressed(GameObject gameObject);
	void IconUp(GameObject gameObject);
	void IconDragged(GameObject gameObject);
	void IconDragged(GameObject gameObject, Vector2 dragAmount);
	void IconClicked(GameObject gameObject);
	Material BackgroundMaterial { get; }
	Texture2DAtlasManager GetAtlasForSprite(string texName);
}
