using UnityEngine;

/// <summary>
/// Holds no state; the constructor does nothing.
/// </summary>
public class CTextureSet
{
	/// <summary>
	/// The init function.
	/// </summary>
	public CTextureSet() 
	{	
	}
}
