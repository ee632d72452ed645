/// <summary>
/// Holds one status effect applied to a character: its template, level data, expiry time, and the
/// caster's ability level and stat modifier captured at creation. All values are set in the
/// constructor and exposed through getters only. The template field is public and can still be
/// reassigned.
/// </summary>
public class CCharacterStatusEffect
{
    CStatusEffectLevel m_effectLevel;
    double m_expiryTime;
    public CStatusEffectInfo m_statusEffectTemplate;

    float m_casterAbilityLevel;
    float m_statModifier;

    internal CCharacterStatusEffect(CStatusEffectInfo statusEffectTemplate, 
                                    CStatusEffectLevel effectLevel, 
                                    double expiryTime, 
                                    float casterAbilityLevel, 
                                    float statModifier)
    {
        // Assigns level structure
        m_effectLevel = effectLevel;
        m_expiryTime = expiryTime;
        m_statusEffectTemplate = statusEffectTemplate;
        m_casterAbilityLevel = casterAbilityLevel;
        m_statModifier = statModifier;
    }

    internal CStatusEffectLevel GetEffectLevel()
    {
        return m_effectLevel;
    }
    internal double GetExpiryTime()
    {
        return m_expiryTime;
    }
    internal float getCasterAbilityLevel()
    {
        return m_casterAbilityLevel;
    }
    internal float getStatModifier()
    {
        return m_statModifier;
    }
}
