/*
 * Plays positional sound effects and the background music track. At construction it loads a table
 * mapping sound ids to file names and a nested action, race, gender and subtype configuration,
 * then registers for play events. playSound walks that tree to pick a random id for the situation
 * and maps it to a file. It hands the file to PlaySound, which reuses or adds an AudioSource on
 * the target object and records it with an expiry time that Update later uses to destroy it. Music
 * goes through the AudioSource on the object named ControllerObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// One row of the id-to-filename table read by ReadSoundNamesFromFile.
/// </summary>
class CSoundEffectFilename
{
	internal string m_filename;
	internal int m_sound_id;

	internal CSoundEffectFilename(int sound_id, string filename)
	{
		m_sound_id = sound_id;
		m_filename = filename;
	}
};

// used when filtered by subtype
class CSoundEffectSubType
{
	public int m_subtype;
	List<int>		m_soundEffectIDs = new List<int>();

	internal CSoundEffectSubType(int subtype)
	{
		m_subtype = subtype;
	}

	internal void addSoundID(int soundID)
	{
		m_soundEffectIDs.Add(soundID);

		
	}

	/// <summary>
	/// Returns one stored id, chosen by indexing with m_rand.Next(count), or 0 when the subtype has
	/// none.
	/// </summary>
	internal int getSoundID()
	{
		int count = m_soundEffectIDs.Count;
		if (count == 0)
			return 0;

		return m_soundEffectIDs[CommonValues.m_rand.Next(count)];
	}

};

class CSoundEffectGender
{
	internal GENDER	m_gender;
	List<CSoundEffectSubType>	m_SoundEffectSubTypes = new List<CSoundEffectSubType>();

	internal CSoundEffectGender(GENDER gender)
	{
		m_gender = gender;
	}

	internal void addSubType(CSoundEffectSubType newSubType)
	{
		m_SoundEffectSubTypes.Add(newSubType);
		
	}

	/// <summary>
	/// Falls back to the first subtype when none matches; with no subtypes at all the index 0
	/// access throws.
	/// </summary>
	internal int getSoundID(int subtype)
	{
		for (int i=0; i<m_SoundEffectSubTypes.Count; i++)
		{
			if (m_SoundEffectSubTypes[i].m_subtype == subtype)
			{
				return m_SoundEffectSubTypes[i].getSoundID();
			}
		}
		// if we didn't find the matching subtype, just return the sound effect list for the first subtype
		return m_SoundEffectSubTypes[0].getSoundID();
	}
};


class CSoundEffectRace
{
	internal int	m_race;
	List<CSoundEffectGender>	m_SoundEffectGenders = new List<CSoundEffectGender>();

	internal CSoundEffectRace(int race)
	{
		m_race = race;
	}

	internal void addGender(CSoundEffectGender newGender)
	{
		m_SoundEffectGenders.Add(newGender);
	}

	/// <summary>
	/// Same fallback one level up: an unknown gender uses the first gender's subtypes.
	/// </summary>
	internal int getSoundID(GENDER gender, int subtype)
	{
		for (int i=0; i<m_SoundEffectGenders.Count; i++)
		{
			if (m_SoundEffectGenders[i].m_gender == gender)
			{
				return m_SoundEffectGenders[i].getSoundID(subtype);
			}
		}

		// if we didn't find the matching gender, just return the sound effect list for the first subtype
		return m_SoundEffectGenders[0].getSoundID(subtype);
	}
};

/// <summary>
/// A CSoundEffectAction holds a list of races against a sound action (e.g. PAIN, DIE, DODGE)
/// a CSoundEffectRace holds a list of genders against a particular race (e.g  ORC, PIXIE, FAIRY, FAE, INSECT)
/// a CSoundEffectGender holds a list of subtypes against a particular gender (e.g MALE, FEMALE, NONE)
/// a CSoundEffectSubType holds a list of sound files against a particular subtype (e.g. 1,2,3)
/// </summary>
class CSoundEffectAction
{
	internal HW_SOUND_EFFECT_ID	m_action;
	List<CSoundEffectRace>	m_SoundEffectRaces = new List<CSoundEffectRace>();

	internal CSoundEffectAction(HW_SOUND_EFFECT_ID action)
	{
		m_action = action;
	}

	internal void addRace(CSoundEffectRace newRace)
	{
		m_SoundEffectRaces.Add(newRace);
	}

	/// <summary>
	/// An unknown race uses the first race, so any race gets a sound as long as one race is
	/// configured for the action.
	/// </summary>
	internal int getSoundID(int race_id, GENDER gender, int subtype)
	{
		for (int i=0; i<m_SoundEffectRaces.Count; i++)
		{
			if (m_SoundEffectRaces[i].m_race == race_id)
			{
				return m_SoundEffectRaces[i].getSoundID(gender, subtype);
			}
		}
		// if we didn't find the matching race, just use the first race
		return m_SoundEffectRaces[0].getSoundID(gender, subtype);
	}

};

/// <summary>
/// Tracks an AudioSource added to a game object, the sound id it plays, and the NetTime after which
/// Update removes it.
/// </summary>
public class SoundObject
{
	internal AudioSource m_AudioSource;
    internal GameObject m_GameObject;
    internal double m_expires;
    internal int sound_id;

};

/// <summary>
/// Payload of a PlaySound event; HandleEvent passes its fields straight to playSound.
/// </summary>
public class SoundInfo
{
	public GameObject GameObject { get; private set; }
	public HW_SOUND_EFFECT_ID Action { get; private set; }
	public int Race { get; private set; }
	public GENDER Gender { get; private set; }
	public int SubType { get; set; }

	public SoundInfo (GameObject gameObject,HW_SOUND_EFFECT_ID action, int race, GENDER gender, int subType)
	{
		GameObject = gameObject;
		Action = action;
		Race = race;
		Gender = gender;
		SubType = subType;

	}
}

/// <summary>
/// Event carrying a type and a data object that GetData returns unchanged.
/// </summary>
public class CHEvent : IEvent
{
	private readonly object eventData;

	public CHEvent(CelticHeroesEvent eventType, object data)
	{
		EventType = eventType;
		eventData = data;
	}

	public CelticHeroesEvent EventType { get; set; }

	public object GetData()
	{
		return eventData;
	}
}

public class CSoundManager : IEventListener
{
	CController	m_controller;
	float m_volume;

	List<CSoundEffectAction>	m_SoundEffectActions = new List<CSoundEffectAction>();
	List<CSoundEffectFilename>	m_soundEffectFilenames = new List<CSoundEffectFilename>();

	internal CSoundManager(CController in_controller)
	{
		m_controller = in_controller;

		// set up stored values
		if(m_controller.m_settings != null)
			m_volume = m_controller.m_settings.GetMusicVolume();
		else
			m_volume = 1f;
		// Clamped to the range 0 to 1, e.g. a stored 1.4 becomes 1.
		if(m_volume > 1f) m_volume = 1f;
		if(m_volume < 0f) m_volume = 0f;

		// Both tables are read before the listeners are added, so no PlaySound event reaches this
		// object before the lookup data is in place.
		ReadSoundNamesFromFile();
		ReadSoundConfigs();

		EventManager.instance.AddListener(this, CelticHeroesEvent.PlayMusic);
		EventManager.instance.AddListener(this, CelticHeroesEvent.PlaySound);
	}

	#region IEventListener implementation
	/// <summary>
	/// A PlaySound event whose data is not a SoundInfo still returns true; types other than the two
	/// registered return false.
	/// </summary>
	public bool HandleEvent (IEvent evt)
	{
		switch(evt.EventType)
		{
		case CelticHeroesEvent.PlayMusic:
			return true;
		case CelticHeroesEvent.PlaySound:
			SoundInfo soundInfo = evt.GetData() as SoundInfo;
			if(soundInfo != null)
			{
				playSound(soundInfo.GameObject,soundInfo.Action,soundInfo.Race,soundInfo.Gender,soundInfo.SubType);
			}
			return true;
		}
		return false;

	}
	#endregion


	/// <summary>
	/// Each line is id,filename; a line without a comma or with a non-numeric id makes the parsing
	/// throw.
	/// </summary>
	private void ReadSoundNamesFromFile()
	{
		TextAsset soundFile = (TextAsset) CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/sound_effect_filenames.txt" );

		using (StringReader reader = new StringReader(soundFile.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				//split on commas
				string[] sound_array = line.Split(',');
				int soundID = int.Parse(sound_array[0]);
				string filename = sound_array[1];

				m_soundEffectFilenames.Add(new CSoundEffectFilename(soundID, filename));
				
			}
		}
	}

	private void ReadSoundConfigs()
	{
		TextAsset soundFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/sound_effect_config.txt" );


		using (StringReader reader = new StringReader(soundFile.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null )
			{
				int numActions = int.Parse(line);
				for (int actionN = 0; actionN < numActions; actionN++)
				{
					// start a line - the action type number and the number of races
					line = reader.ReadLine();
					// Only a missing action line ends reading early; a line missing deeper in the
					// nesting reaches Split on null and throws.
					if (line == null)
						break;
					string[] strings = line.Split(',');
					int action = int.Parse(strings[0]);
					int numRaces = int.Parse(strings[1]);

					CSoundEffectAction thisAction = new CSoundEffectAction((HW_SOUND_EFFECT_ID)action);
					// Each node is attached to its parent before its children are read, so the
					// tree fills top-down in file order.
					m_SoundEffectActions.Add(thisAction);

					for (int raceN = 0; raceN < numRaces; raceN++)
					{
						line = reader.ReadLine();
						string[] raceStrings = line.Split(',');
						int race_id = int.Parse(raceStrings[0]);
						int numGenders = int.Parse(raceStrings[1]);

						CSoundEffectRace thisRace = new CSoundEffectRace(race_id);
						thisAction.addRace(thisRace);

						for (int genderN = 0; genderN < numGenders; genderN++)
						{
							line = reader.ReadLine();
							string[] genStrings = line.Split(',');
							GENDER gender = (GENDER)(int.Parse(genStrings[0]));
							int numSubTypes = int.Parse(genStrings[1]);

							CSoundEffectGender thisGender = new CSoundEffectGender(gender);
							thisRace.addGender(thisGender);

							for (int subTypeN = 0; subTypeN < numSubTypes; subTypeN++)
							{
								line = reader.ReadLine();
								string[] subTypeStrings = line.Split(',');
								
								int subType = int.Parse(subTypeStrings[0]);
								int numSounds = int.Parse(subTypeStrings[1]);

								CSoundEffectSubType newSubType = new CSoundEffectSubType(subType);
								thisGender.addSubType(newSubType);

								for (int soundN = 0; soundN < numSounds; soundN++)
								{
									line = reader.ReadLine();
									int soundID = int.Parse(line);
									newSubType.addSoundID(soundID);
								}

                            } // end of loop through subtypes

						} // end of loop through genders

					} // end of loop through races

				} // end of loop through actions

			} // end of loop through reading lines
		} // end of using statemment
	}



	// Update is called once per frame
	public void Update ()
	{
		// Walks backwards so removing an entry does not shift the entries still to be checked.
		for (int i=m_soundObjects.Count-1; i>=0; i--)
		{
			SoundObject soundObject = m_soundObjects[i];
			// Expiry is the clip length plus 30 seconds after the last play, in NetTime seconds.
			if (soundObject.m_expires < NetTime.Now)
			{
				if (soundObject.m_AudioSource != null)
				{
					// Destroys only the AudioSource component, not the game object it sits on.
					GameObject.Destroy(soundObject.m_AudioSource);
				}

				m_soundObjects.Remove(soundObject);
			}
		}
	}

	/// <summary>
	/// Stores the volume used for later music clips and applies it to the current music source at
	/// once.
	/// </summary>
	public void SetVolume(float newVal)
	{
		m_volume = newVal;

		AudioSource music = GameObject.Find("ControllerObject").GetComponent<AudioSource>();
		music.volume = newVal;
    }

	internal void PlaySound(GameObject obj, int sound_id, string in_fileSound)
	{
		// first find out if we actually have a sound_id attached to this object
		SoundObject soundObject = null;
		for (int i= 0; i<m_soundObjects.Count; i++)
		{
			soundObject = m_soundObjects[i];
            // Reuse needs the same object and id, a non-negative id and a source Unity has not
            // destroyed; a source removed by RemoveAllAudioSourcesFromObject compares equal to
            // null here, so a new one is added instead.
            if (soundObject.m_GameObject == obj && soundObject.sound_id == sound_id && sound_id >= 0 && soundObject.m_AudioSource != null)
            {
                // can re-use the existing audiosource - just play the existing sound
                soundObject.m_AudioSource.Play();

                // But do update the expires...
                soundObject.m_expires = NetTime.Now + soundObject.m_AudioSource.clip.length + 30;

                return;
			}
		}

        // if we got to here, then we need to create an audio source and add that to the object
		soundObject = new SoundObject();
		soundObject.m_GameObject = obj;
        soundObject.sound_id = sound_id;
		// New sources use a custom rolloff with an 18-unit maximum distance.
		soundObject.m_AudioSource = obj.AddComponent("AudioSource") as AudioSource;
		soundObject.m_AudioSource.rolloffMode = AudioRolloffMode.Custom;
		soundObject.m_AudioSource.maxDistance = 18f;

		// Resources.Load returns null for a missing asset, so only a clip that loads is played and
		// tracked.
		AudioClip sound = (AudioClip)Resources.Load("audio/new/" + in_fileSound);
		if (sound != null)
		{
			soundObject.m_AudioSource.clip = sound;
			soundObject.m_AudioSource.Play();
			// also update the expires so we get an idea about when to remove this sound from the object
			soundObject.m_expires = NetTime.Now + soundObject.m_AudioSource.clip.length + 30;

			m_soundObjects.Add(soundObject);
		}
		else
		{
			UnityEngine.Debug.Log("Error: attempted to play sound that doesn't exist :- " + in_fileSound);
		}

	}

	/// <summary>
	/// Linear search over the filename table; returns null when the id has no entry.
	/// </summary>
	private string GetFilenameForID(int soundEffectID)
	{
		for (int i=0; i<m_soundEffectFilenames.Count; i++)
		{
        	if (m_soundEffectFilenames[i].m_sound_id == soundEffectID)
        	{
            	return m_soundEffectFilenames[i].m_filename;
			}
		}
		return null;
	}

	/// <summary>
	/// Destroys every AudioSource on the root object itself, not on its children; matching
	/// m_soundObjects entries stay listed until Update expires them.
	/// </summary>
	internal static void RemoveAllAudioSourcesFromObject(GameObject rootObject)
	{
		if (rootObject != null)
		{
			AudioSource[] sources = rootObject.GetComponents<AudioSource>();

            foreach (AudioSource source in sources)
			{
				if (source != null)
				{
                    GameObject.Destroy(source);
	            }
			}

		}
	}

	/// <summary>
	/// Finds the first config entry for the action, then picks an id for race, gender and subtype
	/// through the fallback chain.
	/// </summary>
	public void playSound(GameObject obj, HW_SOUND_EFFECT_ID action, int race, GENDER gender, int subtype)
	{
		int actionIndex = -1;
		for (int i=0; i<m_SoundEffectActions.Count; i++)
		{
			if(m_SoundEffectActions[i].m_action == action)
			{
				actionIndex = i;
				break;
			}
		}

		int sound_id = 0;
		if (actionIndex > -1)
			sound_id = m_SoundEffectActions[actionIndex].getSoundID(race, gender, subtype);

		// With no matching action sound_id stays 0, which passes this test, so the file for id 0
		// is looked up and played; only a negative id from the config skips playback.
		if (sound_id > -1)
		{
			string fileSound = GetFilenameForID(sound_id);

			PlaySound(obj, sound_id, fileSound);
		}

	}

	/// <summary>
	/// With music on, a clip is loaded only if none is set or its name differs, so repeating the
	/// same track keeps its clip, loop and volume; with music off the current clip is unloaded
	/// instead.
	/// </summary>
	internal void playMusic(string sound, bool looping)
	{
		CUtilities.logDebug("playing music " + sound);
		AudioSource music = GameObject.Find("ControllerObject").GetComponent<AudioSource>();
		if (m_controller.m_settings.GetMusicOn())
		{
            if (music.clip == null || music.clip.name != sound)
            {
                AudioClip soundClip = (AudioClip)Resources.Load("audio/new_music/" + sound);                                                
                music.clip = soundClip;
                music.loop = looping;
                music.volume = m_volume;
            }

			startMusic();
		}
		else
		{
			unloadMusic();
		}

	}


	/// <summary>
	/// Releases the current music clip through Resources.UnloadAsset; nothing happens when no clip
	/// is set.
	/// </summary>
	public void unloadMusic()
	{
		AudioSource music = GameObject.Find("ControllerObject").GetComponent<AudioSource>();
		if (music.clip != null)
		{
			Resources.UnloadAsset(music.clip);

		}
	}

	public void startMusic()
	{
  		AudioSource music = GameObject.Find("ControllerObject").GetComponent<AudioSource>();
		if (music.clip != null)
		{
			music.Play();
		}

	}

	/// <summary>
	/// Stops the current clip, then unloads it.
	/// </summary>
	public void stopMusic()
	{
		AudioSource music = GameObject.Find("ControllerObject").GetComponent<AudioSource>();
		if (music.clip != null)
		{
			music.Stop();
		}
		
		unloadMusic();
	}

	/// <summary>
	/// Sources created by PlaySound that got a clip, shared by PlaySound for reuse and by Update
	/// for expiry.
	/// </summary>
	List<SoundObject> m_soundObjects = new List<SoundObject>();

}
