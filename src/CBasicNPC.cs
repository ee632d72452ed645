using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lightweight client record for a non-player character as sent by the server. It holds position
/// prediction, status effects, the attack target and the quest, trainer, shop or mail icon.
/// </summary>
class CBasicNPC : IBasicEntity
{
    // NPC specific params
    public int m_level;
    public float m_aggroRange;
    public float m_scale;
    public List<CCharacterStatusEffect> m_statusEffects = new List<CCharacterStatusEffect>();
    public int m_currentHealth;
    public int m_lockedStatus;
    public float m_currentDistance;
    /// <summary>
    /// Stays null until the full character is created; nothing in this class sets it beyond
    /// clearing it in the constructor.
    /// </summary>
    internal CNonPlayerCharacter m_mobData; // set when this label switches from being a label to being a warmapped character

    public bool m_inCombat;

    // used to link to quest connections
    public CSpawnIconInfoCollection m_SpawnIconInfoCollection; // list of my connections
    public CSpawnIconInfo m_activeSpawnIconInfo;  // currently active connection (following the user through quests)

    private CCharacter.CHARACTER_TYPE m_attackTargetType = CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_NONE;
    /// <summary>
    /// -1 together with CHARACTER_TYPE_NONE means no attack target.
    /// </summary>
    private int m_attackTargetID = -1;

    // The actual unique ID of the NPC on the server
    // vs its template id, which is used to lookup client side data
    public int m_serverID;

    // Template ID
    public int m_templateNumber;

    //Position on landscape.
    public Vector3 m_position;

    //Position used when using character prediction. Tells us where we should go from m_startTime to m_endTime
    public Vector3 m_startPos;
    public Vector3 m_endPos;
    public double m_startTime;
    public double m_endTime;

    //Direction
    public Vector2 m_direction;

    //Relationship opinion
    public int m_opinion;

    //Hit points.
    public int m_hitpoints;
    public int m_energy;

    // conversation id
    public int m_conversation_id;

    //constructor
    internal CBasicNPC(int serverID, int templateNumber, Vector3 position, Vector2 direction, int opinion, int hitpoints, int energy, int conversation_id, int level, float aggroRange, float scale, double currentTime)
    {
        m_serverID = serverID;
        m_templateNumber = templateNumber;
        //The positions have to be equal, since we use them for position prediction
        m_position = position;
        m_startPos = position;
        // Start, end and current position all begin equal, so updateEstimatedPosition holds the
        // character still until a real movement segment is set.
        m_endPos = position;

        //The start time and end time has to be equal since we can't do any predictions if we don't know how quickly this thing is walking
        m_startTime = currentTime;
        // With equal start and end times the time span is zero, so updateEstimatedPosition snaps
        // straight to m_endPos and never divides by zero.
        m_endTime = currentTime;

        m_direction = direction;
        m_opinion = opinion;

        m_hitpoints = hitpoints;
        // Current health starts at the full hit points passed in.
        m_currentHealth = hitpoints;

        m_energy = energy;
        m_conversation_id = conversation_id;
        m_level = level;
        m_mobData = null;

        m_aggroRange = aggroRange;
        m_scale = scale;

        m_SpawnIconInfoCollection = null;
        m_activeSpawnIconInfo = null;

        m_inCombat = false;
    }

    /// <summary>
    /// This is called whenever we update quest state, or request info about this character.
    /// It updates the active spawn icon
    /// If it has changed, then we tell our pc to break and recreate its icon
    /// </summary>
    /// <param name="game"></param>
    /// <returns>true if the quest icon has changed</returns>
    internal bool updateConnectionToCharacter(CGame game)
    {
        // With no icon collection the active icon is left untouched and the method reports no
        // change.
        if (m_SpawnIconInfoCollection != null)
        {
            SII_TYPE old_type = SII_TYPE.SII_NONE;
            if (m_activeSpawnIconInfo != null)
            {
                old_type = m_activeSpawnIconInfo.m_type;
            }

            // The active icon is rebuilt from scratch on every call, so an icon whose condition no
            // longer holds drops out.
            m_activeSpawnIconInfo = null; // we will work out the connection based on the data this character has

            // for all our spawnIconInfos
            for (int i = 0; i < m_SpawnIconInfoCollection.m_SpawnIconInfos.Count; i++)
            {
                // get the SII_info
                CSpawnIconInfo info = m_SpawnIconInfoCollection.m_SpawnIconInfos[i];

                // Candidates are checked in list order and each one only has to beat the current
                // best; the final pick therefore depends on TakesPreferenceOver as well as list
                // order.
                if (info.TakesPreferenceOver(m_activeSpawnIconInfo))
                {
                    switch (info.m_type)
                    {
                        case SII_TYPE.SII_QUEST_GIVER: 
                        case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                            if (game.m_quests != null)
                            {
                                if (game.m_quests.IsAvailable(info.m_param1))
                                {
                                    m_activeSpawnIconInfo = info;
                                    // The entry's own type is rewritten here, so it can switch
                                    // between quest giver and not-yet-available across calls as
                                    // the quest state changes.
                                    info.m_type = SII_TYPE.SII_QUEST_GIVER;
                                }
                                else if (game.m_quests.IsNotYetAvailable(info.m_param1))
                                {
                                    // This test is true whenever an active icon exists, because no
                                    // type equals both values. A not-yet-available quest therefore
                                    // replaces any earlier pick that got through the preference
                                    // check.
                                    if (m_activeSpawnIconInfo == null || m_activeSpawnIconInfo.m_type != SII_TYPE.SII_QUEST_ADVANCER || m_activeSpawnIconInfo.m_type != SII_TYPE.SII_NONE)
                                    {
                                        m_activeSpawnIconInfo = info;
                                        info.m_type = SII_TYPE.SII_QUEST_GIVER_NOT_YET;
                                    }
                                }
                            }
                            break;
                        case SII_TYPE.SII_QUEST_ADVANCER:
                            if (game.m_quests != null)
                            {
                                if (game.m_quests.IsStageAvailable(info.m_param1, info.m_param2))
                                {
                                    m_activeSpawnIconInfo = info;
                                }
                            }
                            break;

                        case SII_TYPE.SII_TRAINER:
                            if (game.GetPlayer() != null)
                            {
                                if (game.GetPlayer().CharacterData.hasAbility(info.m_param1) == false)
                                {
                                    // Zero in m_param2 means the trainer serves every class; any
                                    // other value must match the player's class.
                                    if (info.m_param2 == 0 || info.m_param2 == (int)game.GetPlayer().CharacterData.GetClassType())
                                    {
                                        // this icon has preference over the last icon
                                        m_activeSpawnIconInfo = info;
                                    }
                                }
                            }
                            break;

                        case SII_TYPE.SII_SHOP:
                            if (game.GetPlayer() != null)
                            {
                                // Zero in m_param3 means the shop serves every class.
                                if (info.m_param3 == 0 || info.m_param3 == (int)game.GetPlayer().CharacterData.GetClassType())
                                {
                                    // this icon has preference over the last icon
                                    m_activeSpawnIconInfo = info;
                                }
                            }
                            break;

                        case SII_TYPE.SII_MAIL:
                            if (game.GetPlayer() != null)
                            {
                                // Zero in m_param3 means the mail icon shows for every class.
                                if (info.m_param3 == 0 || info.m_param3 == (int)game.GetPlayer().CharacterData.GetClassType())
                                {
                                    // this icon has preference over the last icon
                                    m_activeSpawnIconInfo = info;
                                }
                            }
                            break;

                        case SII_TYPE.SII_NONE:
                            break;
                    }
                }
            }

            SII_TYPE new_type = SII_TYPE.SII_NONE;
            if (m_activeSpawnIconInfo != null)
            {
                new_type = m_activeSpawnIconInfo.m_type;
            }
            // Only the type is compared, so switching between two entries of the same type reports
            // no change.
            if (new_type != old_type)
            {
                return true;
            }
        }
        return false; // nothing has changed
    }

    /// <summary>
    /// Walk along position from start to end (by prediction)
    /// Takes current time and applies
    /// </summary>
    /// <param name="currentTime">The current time</param>
    public void updateEstimatedPosition(double currentTime)
    {
        //adjust the character so that he's smoothly moving.
        double timeDelta = m_endTime - m_startTime;
        // A zero or negative span, or a time at or past the end, snaps to the end point. This also
        // blocks a divide by zero in the line below.
        if (timeDelta <= 0 || currentTime >= m_endTime)
        {
            //No movement.
            m_position = m_endPos;
        }
        else
        {
            // Fraction of the segment covered. For example, start 10.0, end 12.0 and current 11.5
            // give 0.75. A time before the start gives a negative fraction and extrapolates
            // backwards.
            double step = (currentTime - m_startTime)/timeDelta;
            m_position = m_startPos + (m_endPos - m_startPos) * (float)step;
        }
    }

    public SII_TYPE getActiveConnectionType()
    {
        if (m_activeSpawnIconInfo!=null)
        {
            return m_activeSpawnIconInfo.m_type;
        }
        return SII_TYPE.SII_NONE;
    }

    internal void AddStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel effectLevel, double expiryTime, float casterAbilityLevel, float statModifier)
    {
        CCharacterStatusEffect statusEffect = new CCharacterStatusEffect(statusEffectTemplate, effectLevel, expiryTime, casterAbilityLevel, statModifier);
        m_statusEffects.Add(statusEffect);
    }

    internal void ClearStatusEffects()
    {
        // should just need to clear
        m_statusEffects.Clear();
    }
    /// <summary>
    /// Server-wide unique ID, not the template number.
    /// </summary>
    public int ServerID
    {
        get { return m_serverID; }
    }

    public CCharacter.CHARACTER_TYPE CharacterType
    {
        // Always reports mob, whatever the opinion value.
        get { return CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB; }
    }

    public int AttackTargetID
    {
        get { return m_attackTargetID; }
        set { m_attackTargetID = value; }
    }

    public CCharacter.CHARACTER_TYPE AttackTargetType
    {
        get { return m_attackTargetType; }
        set { m_attackTargetType = value; }
    }
}
