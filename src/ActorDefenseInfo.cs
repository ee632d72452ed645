/*
 * Names seven damage kinds and groups an actor's defensive figures as private floats: per-type
 * percentage reductions, one flat value, minimum and maximum defense per range band, and block and
 * miss values.
 */
using System;

public enum DAMAGE_TYPE
{
    PIERCING_DAMAGE,
    SLASHING_DAMAGE,
    CRUSHING_DAMAGE,
    HEAT_DAMAGE,
    COLD_DAMAGE,
    MAGIC_DAMAGE,
    POISON_DAMAGE
}

public class ActorDefenseInfo {

    //Damage Resistances
    //Specific type percentage defense
    private float mPierceDamageReduction;
    private float mSlashDamageReduction;
    private float mCrushDamageReduction;
    private float mHeatDamageReduction;
    private float mColdDamageReduction;
    private float mMagicDamageReduction;

    //Flat Defense
    private float mDefenseFlat;

    //Range Specific Defense
    private float mMeleeMaxDefense;
    private float mMeleeMinDefense;

    private float mCloseRangeMaxDefense;
    private float mCloseRangeMinDefense;

    private float mMidRangeMaxDefense;
    private float mMidRangeMinDefense;

    private float mFarRangeMaxDefense;

    //block
    private float mBlockChance;
    private float mBlockAmount;

    //dodge
    private float mMissChance;
}
