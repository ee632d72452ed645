/// <summary>
/// One avoidance of a character: its type (whose name CSkillTemplateManager.GetAvoidanceTypeText
/// gives) and its value, as the server's stats messages send them.
/// </summary>
public class CAvoidanceType
{
	private int m_avoidanceType;
	private int m_value;

	public CAvoidanceType(int avoidanceType, int value)
	{
		m_avoidanceType = avoidanceType;
		m_value = value;
	}

	public int GetAvoidanceType()
	{
		return m_avoidanceType;
	}

	public int GetValue()
	{
		return m_value;
	}

	public void SetValue(int value)
	{
		m_value = value;
	}
}
