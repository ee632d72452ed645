/*
 * Loads three ID-keyed tables when constructed: animations, rig animation sets and rig files, each
 * from its own named text resource. Each table has a lookup by ID that goes through the matching
 * storage class's GetStorageForID.
 */
using System.Collections.Generic;
using UnityEngine;

public class CAnimationManager
{
	// Member functions.
	internal CAnimationManager(CResourceManager resourceManager)
	{
		m_resourceManager = null;

		m_resourceManager = resourceManager;
		
		// Tables are loaded in the constructor, so the lookups work as soon as the object exists.
		LoadAnimations();
	}

	internal void LoadAnimations( )
	{
		CAnimationFileNameIDStorage.ReadFilenameIDsIntoVector( m_animationList, "animations" );

		CFileNameIDStorage.ReadFilenameIDsIntoVector( m_rigAnimationSets, "rig_animation_filenames" );

		CRigFileIDStorage.ReadRigFileIDsIntoVector( m_rigFileNames, "rig_files" );
	}

	internal CAnimationFileNameIDStorage GetAnimationInfoForID(int animationID)
	{
		return CAnimationFileNameIDStorage.GetStorageForID( m_animationList, animationID);
	}

	internal CFileNameIDStorage GetRigAnimationInfoForID(int rigAnimationID)
	{
		return CFileNameIDStorage.GetStorageForID( m_rigAnimationSets, rigAnimationID );
	}

	internal CRigFileIDStorage GetRigInfoForID(int rigID)
	{
		return CRigFileIDStorage.GetStorageForID( m_rigFileNames, rigID );
	}

	// Member Variables

	private CResourceManager	m_resourceManager;

	/// <summary>
	/// The three lists are separate, and an ID in one table has no tie to IDs in the others.
	/// </summary>
	List<CAnimationFileNameIDStorage> m_animationList		   = new List<CAnimationFileNameIDStorage>();
	List<CFileNameIDStorage>          m_rigAnimationSets	   = new List<CFileNameIDStorage>();
	List<CRigFileIDStorage>           m_rigFileNames		   = new List<CRigFileIDStorage>();

};
