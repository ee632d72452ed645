using UnityEngine;

/// <summary>
/// What a model controller is playing: the animation, its set, its clip and whether it loops.
/// </summary>
class CAnim_Info
{
	internal BASIC_ANIMATIONS m_animation;
	internal int m_animationSet;
	internal AnimationClip m_anim;
	internal bool anim_looping;

	internal CAnim_Info()
	{
		Reset();
	}

	/// <summary>
	/// Forgets the animation, so the next request builds its clip again.
	/// </summary>
	internal void Reset()
	{
		m_animation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_NONE;
		m_animationSet = -1;
		m_anim = null;
		anim_looping = false;
	}
}
