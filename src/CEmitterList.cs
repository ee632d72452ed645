/*
 * Creates particle emitter objects from templates, places and scales them under an optional
 * parent, and records each CEmitter it builds in an internal list. The three Append overloads
 * differ in where the template comes from: a resource name built from a file name, a model
 * particle component, or a particle file config. All three share setScale, which scales the root
 * transform and then recursively multiplies start size and speed through every nested
 * ParticleSystem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class CEmitterList
{
	private List<CEmitter> m_EmitterList = new List<CEmitter>();
	internal int m_nMaxParticles;
	private int m_nMaxEmitters;
	private bool m_bUniformDistribution;
	private CController m_Controller;

    internal CEmitterList(CController controller, int nMaxParticles, bool bUniformDistribution)
	{
		m_Controller = controller;
		m_nMaxParticles = nMaxParticles;
		m_bUniformDistribution = bUniformDistribution;
	  	m_nMaxEmitters = 0;
	}

	public CEmitter Append(GameObject parent, string filename, string emitterName, double ActivityTime, float x, float y, float z, float scale, float radius, float maxRange)
	{
		CEmitter newEmitter = new CEmitter ();
		
		try	
		{
			// Drops the last five characters of filename and appends "_" plus emitterName; for
			// example, "abcdefghij" with "spark" gives "abcde_spark". A filename shorter than five
			// characters makes Substring throw, which the catch below absorbs.
			CParticleTemplate temp = (CParticleTemplate)m_Controller.m_resourceManager.addParticleTemplate (filename.Substring (0, filename.Length - 5) + "_" + emitterName);
			GameObject newEmitterObject = (GameObject)UnityEngine.Object.Instantiate (temp.m_objectTemplate);

			if (parent != null) {
				newEmitterObject.transform.parent = parent.transform;
			}	

			newEmitterObject.transform.localPosition = new Vector3 (x, y, z);
			setScale (newEmitterObject, scale);
			newEmitter.EmitterObject = newEmitterObject;
		}
		catch (Exception)
		{
		}

		// Register in collection
		m_EmitterList.Add (newEmitter);

		// Any exception in the try block is swallowed, so the emitter is still registered and
		// returned, with EmitterObject left null.
		return newEmitter;
	}

	public CEmitter Append(GameObject parent, CModelIDParticleComponent particleComponent, double ActivityTime, float scale, float radius)
	{
		// Returns null and registers nothing unless the component, its effect and its template are
		// all non-null.
		CEmitter newEmitter = null;

		if (particleComponent != null && particleComponent.m_particleEffect != null && particleComponent.m_particleEffect.m_particleTemplate != null)
		{
			newEmitter = new CEmitter();

			GameObject newEmitterObject = (GameObject)UnityEngine.Object.Instantiate(particleComponent.m_particleEffect.m_particleTemplate.m_objectTemplate);

			// keep the emitter's own rotation under the parent
			if (parent != null)
			{
				// Assigning transform.parent alone keeps the world rotation and changes the local
				// angles. Saving and restoring localEulerAngles keeps the prefab's own rotation
				// relative to the new parent.
				Vector3 objectRotation = newEmitterObject.transform.localEulerAngles;

				newEmitterObject.transform.parent = parent.transform;

				newEmitterObject.transform.localEulerAngles = objectRotation;
			}

			// Position comes from the component's bone offset instead of explicit coordinates.
			newEmitterObject.transform.localPosition = particleComponent.m_attachBone1Offset;
			setScale(newEmitterObject, scale);
			if (CEmitter.DebugEmitters)
			{
				CUtilities.logDebug("loading particle " + particleComponent.m_particleEffect.m_particleTemplate.m_ResourceFilename);
			}
			newEmitter.EmitterObject = newEmitterObject;
			
			// Register in collection
			m_EmitterList.Add(newEmitter);
		}

		return newEmitter;
	}

	internal void setScale(GameObject emitterObject, float scale)
	{
		// Requires a ParticleSystem on the root and on every descendant visited by setChildScale.
		// Values are multiplied, so scale 2 doubles the template's start size and speed.
		ParticleSystem emitter = emitterObject.GetComponent<ParticleSystem> ();
		emitterObject.transform.localScale = new Vector3 (scale, scale, scale);
		emitter.startSize = emitter.startSize * scale;
		emitter.startSpeed = emitter.startSpeed * scale;
		
		setChildScale (emitterObject, scale);
	}

	internal void setChildScale(GameObject emitterObject, float scale)
	{
		// Child transforms already inherit the root localScale, so only start size and speed are
		// scaled here, at every depth.
		for (int i=0; i<emitterObject.transform.childCount; i++)
		{
			GameObject child = emitterObject.transform.GetChild (i).gameObject;
			ParticleSystem childEmitter = child.transform.GetComponent<ParticleSystem> ();
			childEmitter.startSize = childEmitter.startSize * scale;
			childEmitter.startSpeed = childEmitter.startSpeed * scale;
			setChildScale (child, scale);
		}
	}

	internal CEmitter Append(GameObject parent, CParticleFileConfig particleEffect, double activityTime, float x, float y, float z, float scale, int max_range, int radius, bool orientateToBones)
	{
		CEmitter newEmitter = new CEmitter();
		// particleEffect and its template are used without checks, so both must be non-null.
		GameObject newEmitterObject = (GameObject)UnityEngine.Object.Instantiate(particleEffect.m_particleTemplate.m_objectTemplate);
		
		// Captures the instantiated prefab's world rotation before parenting. It is stored as the
		// orientation only when orientateToBones is true.
		Quaternion boneRotation = newEmitterObject.transform.rotation;

		if (parent != null)
		{
			newEmitterObject.transform.parent = parent.transform;
		}

		newEmitterObject.transform.localPosition = new Vector3(x, y, z);		
		setScale(newEmitterObject, scale);
		if (CEmitter.DebugEmitters)
		{
			CUtilities.logDebug("loading particle " + particleEffect.m_particleTemplate.m_ResourceFilename + " at " + x + "," + y + "," + z);
		}
		newEmitter.EmitterObject = newEmitterObject;
		newEmitter.m_orientated = orientateToBones;
		if (orientateToBones)
		{
			newEmitter.m_orientation = boneRotation;
		}

		// Register in collection
		m_EmitterList.Add(newEmitter);
		
		return newEmitter;
	}
};
