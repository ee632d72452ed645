using UnityEngine;

/// <summary>
/// How one texture animates: its UV scroll per frame, the frame rate and the number of frames.
/// </summary>
public class CAnimatedTextureConfig
{
	public string m_textureName;
	public float m_frameRate;
	public Vector2 m_uvAnim;
	public int m_numFrames;

	public CAnimatedTextureConfig(string textureName, float frameRate, Vector2 uvAnim, int numFrames)
	{
		m_textureName = textureName;
		m_frameRate = frameRate;
		m_uvAnim = uvAnim;
		m_numFrames = numFrames;
	}
}
