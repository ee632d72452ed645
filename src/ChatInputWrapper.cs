/*
 * Input field that writes StartUpText into itself on the next selection after each assignment; the
 * flag limits this to once per assignment, so later selections leave typed text alone.
 */
using UnityEngine;

//----------------------------------------------
// Class for setting the customized chat title in the chat window.
//----------------------------------------------
public class ChatInputWrapper : UIInput
{
    private bool m_textNeedsSet = false;

    internal string StartUpText
    {
        get
        {
            return m_startUpText;
        }
        set
        {
            m_startUpText = value;
            m_textNeedsSet = true;
        }
    }

    private string m_startUpText = string.Empty;

    //NGUI copying
    protected override void OnSelect(bool isSelected)
    {
        base.OnSelect(isSelected);

        if (m_textNeedsSet)
        {
            this.value = m_startUpText;

            m_textNeedsSet = false;
        }
    }

}
