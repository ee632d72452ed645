/*
 * Holds animation settings and builds them by type name. Create looks the string up in the shared
 * static registry and runs the stored delegate, so entries must be registered before Create is
 * called; an unknown name gives null. readXmlNode is the virtual hook for reading a node's
 * attributes, and the base version does nothing. The enum numbers the animation kinds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class AnimationBase
{
    public int startFrame;
    public int endFrame;

    public int wrapMode;
    public bool getAllFiles;
    public Vector2 spriteSheetResize;

    //frame speed
    public int minFrameSpeed;
    public int maxFrameSpeed;
    public int variableFrames;

    public int loops;

    public string filepath;
    public string extension;

    //loop animation units
    public string loopAnimationUnits;
    public string frameSpriteSheet;

    /// <summary>
    /// One dictionary shared by every caller; string keys use the default ordinal comparison, so
    /// "Basic" and "basic" are separate entries.
    /// </summary>
    public static Dictionary<string, Func<AnimationBase> > m_registeredTypes
                                            = new Dictionary<string, Func<AnimationBase>>();

    public AnimationBase()
    {

    }

    public static AnimationBase Create( string inType )
    {
        // A missing key returns null instead of throwing, so callers must check the result before
        // using it.
        if( m_registeredTypes.ContainsKey( inType ) )
        {
            return m_registeredTypes[inType]();
        }
        return null; //error
    }

    //Reads in attributes for class
    public virtual void readXmlNode( XmlNode inNode ) {}
}

//for sprite sheet
public class BasicAnimations : AnimationBase
{
    public BasicAnimations() {}
}

//for loose images
public class CustomAnimations : AnimationBase
{
    public CustomAnimations() {}
}

public enum BASIC_ANIMATIONS
{
    /// <summary>
    /// Setting NONE to -1 makes the implicit numbering start STAND at 0.
    /// </summary>
    BASIC_ANIMATIONS_NONE = -1,
    BASIC_ANIMATIONS_STAND, //0
    BASIC_ANIMATIONS_WALK, //1
    BASIC_ANIMATIONS_RUN, //2
    BASIC_ANIMATIONS_ATTACK_MODE_STAND, //3
    BASIC_ANIMATIONS_DEATH_1, //4
    BASIC_ANIMATIONS_SKILL_GENERAL, //5
    BASIC_ANIMATIONS_SKILL_TOWARDS, //6
    BASIC_ANIMATIONS_ATTACK1, //7
    BASIC_ANIMATIONS_ATTACK2, //8
    BASIC_ANIMATIONS_ATTACK3, //9
    BASIC_ANIMATIONS_WAVE, //10
    BASIC_ANIMATIONS_BOW, //11
    BASIC_ANIMATIONS_HIT, //12
    BASIC_ANIMATIONS_BLOCK, //13
    BASIC_ANIMATIONS_DODGE_1, //14
    BASIC_ANIMATIONS_DODGE_2, //15
    BASIC_ANIMATIONS_DEATH_2, //16
    BASIC_ANIMATIONS_KISS, //17
    BASIC_ANIMATIONS_CHEER, //18
    BASIC_ANIMATIONS_DISAPOINTED, //19
    BASIC_ANIMATIONS_JUMP, //20
    BASIC_ANIMATIONS_SALUTE, //21
    BASIC_ANIMATIONS_NO, //22
    BASIC_ANIMATIONS_SKILL_CHARGING, //23
    BASIC_ANIMATIONS_BLOCK_OFFHAND, //24
    BASIC_ANIMATIONS_PICK_UP, //25
    BASIC_ANIMATIONS_IN_CONVO, //26

    BASIC_ANIMATIONS_UI_SCREEN_IDLE, //27

    /// <summary>
    /// 28 is skipped; from here members carry explicit values, so adding a member above this line
    /// renumbers only the implicit ones up to 27.
    /// </summary>
    BASIC_ANIMATIONS_DANCE = 29,
    BASIC_ANIMATIONS_SPECIAL_ATTACK = 30,
    BASIC_ANIMATIONS_SKILL_GENERAL_LONG = 31,
    BASIC_ANIMATIONS_EMOTE_WEAPON = 32,
    BASIC_ANIMATIONS_LEVEL_UP = 33,
    BASIC_ANIMATIONS_STAND_VARIATION1 = 34,
    BASIC_ANIMATIONS_STAND_VARIATION2 = 35,
    BASIC_ANIMATIONS_STAND_VARIATION3 = 36,
}
