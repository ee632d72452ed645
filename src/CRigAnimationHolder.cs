using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The animation sets of a rig, one per weapon or model subtype, as listed in the rig file. A set
/// that lacks an animation falls back to the rig's default set (set 0, or the first one read).
/// </summary>
class CRigAnimationHolder
{
	private CResourceManager m_resourceManager;
	private CAnimationManager m_animationManager;
	private List<int> m_setIDs = new List<int>();
	private List<CBasicAnimationSet> m_sets = new List<CBasicAnimationSet>();

	internal CRigAnimationHolder(CResourceManager resourceManager, CAnimationManager animationManager)
	{
		m_resourceManager = resourceManager;
		m_animationManager = animationManager;
	}

	private CBasicAnimationSet GetSet(int setID)
	{
		int index = m_setIDs.IndexOf(setID);
		if (index < 0)
		{
			return null;
		}
		return m_sets[index];
	}

	private CBasicAnimationSet GetDefaultSet()
	{
		CBasicAnimationSet set = GetSet(0);
		if (set == null && m_sets.Count > 0)
		{
			set = m_sets[0];
		}
		return set;
	}

	internal void AddAnimation(int animationNumber, int animationID, int setID)
	{
		CBasicAnimationSet set = GetSet(setID);
		if (set == null)
		{
			set = new CBasicAnimationSet(setID, m_resourceManager, m_animationManager);
			m_setIDs.Add(setID);
			m_sets.Add(set);
		}
		set.SetAnimation(animationID, animationNumber);
	}

	/// <summary>
	/// The rig object that came with the first animation of any set.
	/// </summary>
	internal GameObject getRigObject()
	{
		for (int i = 0; i < m_sets.Count; i++)
		{
			GameObject rigObject = m_sets[i].GetObject();
			if (rigObject != null)
			{
				return rigObject;
			}
		}
		return null;
	}

	internal AnimationClip GetAnimation(int animationNumber, int setID)
	{
		AnimationClip clip = null;
		CBasicAnimationSet set = GetSet(setID);
		if (set != null)
		{
			clip = set.GetAnimation(animationNumber);
		}
		if (clip == null)
		{
			CBasicAnimationSet defaultSet = GetDefaultSet();
			if (defaultSet != null && defaultSet != set)
			{
				clip = defaultSet.GetAnimation(animationNumber);
			}
		}
		return clip;
	}

	internal AnimationClip GetAttackAnimation(int setID)
	{
		AnimationClip clip = null;
		CBasicAnimationSet set = GetSet(setID);
		if (set != null)
		{
			clip = set.GetAttackAnimation();
		}
		if (clip == null)
		{
			CBasicAnimationSet defaultSet = GetDefaultSet();
			if (defaultSet != null && defaultSet != set)
			{
				clip = defaultSet.GetAttackAnimation();
			}
		}
		return clip;
	}

	/// <summary>
	/// Available in the set or, failing that, in the default set.
	/// </summary>
	internal bool AnimationAvailable(int animationNumber, int setID)
	{
		if (AnimationAvailableForSubtype(animationNumber, setID))
		{
			return true;
		}
		CBasicAnimationSet defaultSet = GetDefaultSet();
		return defaultSet != null && defaultSet.isAvailable(animationNumber);
	}

	/// <summary>
	/// Available in that set itself, without the default set's fallback.
	/// </summary>
	internal bool AnimationAvailableForSubtype(int animationNumber, int setID)
	{
		CBasicAnimationSet set = GetSet(setID);
		return set != null && set.isAvailable(animationNumber);
	}
}
