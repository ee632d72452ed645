/*
 * Pairs a Quest with its UI button and sets that button's UIToggle check state.
 */
using UnityEngine;

internal class CQuestWrapper
{
	internal Quest m_quest;
	internal GameObject m_button;
	
	internal CQuestWrapper(Quest quest, GameObject button)
	{
		m_button = button;
		m_quest = quest;
	}
	
	internal void setChecked(bool isChecked)
	{
		m_button.GetComponent<UIToggle>().value = isChecked;
	}

}
