/*
 * Holds the queued data for one confirm popup. It adds a sender ID, an extra ID and a link back to
 * the owning ConfirmPopup_HUD to the base popup data. When a shown popup object is attached, its
 * OK and cancel buttons call the HUD's yes and no handlers with this container, and hasTimedOut
 * lets the HUD close the popup once its time to live has passed.
 */
using UnityEngine;

class ConfirmPopupDataContainer : PopupDataContainer
{
    private int m_extraID;
    private int m_senderID;
    private ConfirmPopup_HUD m_hudController;

    internal ConfirmPopupDataContainer(ConfirmPopup_HUD hudController, double startTime, double timeToLive, bool confirmOnly, string title, string mainText, PopupDataContainer.POPUP_TYPE popupType, int senderID, int extraID)
        : base(startTime, timeToLive, confirmOnly, title, mainText, popupType)
    {
        m_extraID = extraID;
        m_senderID = senderID;
        m_hudController = hudController;
    }

    internal int ExtraID
    {
        get
        {
            return m_extraID;
        }
    }

    internal int SenderID
    {
        get
        {
            return m_senderID;
        }
    }

    internal override BasePopupContainer PopupLink
    {

        set
        {
            // After the base setter runs, the popup object's buttons are wired only if a link is
            // now present, so assigning null wires nothing.
            base.PopupLink = value;

            if (m_popupLink != null)
            {
                m_popupLink.PopupObject.CancelCallBack = new UIEventListener.VoidDelegate(PressedNo);
                m_popupLink.PopupObject.OkCallBack = new UIEventListener.VoidDelegate(PressedYes);
            }
        }
    }

    private void PressedNo(GameObject g)
    {
        if (m_hudController != null)
        {
            m_hudController.PopupReturnedNo(this);
        }
    }

    private void PressedYes(GameObject g)
    {
        if (m_hudController != null)
        {
            m_hudController.PopupReturnedYes(this);
        }
    }

    internal bool hasTimedOut(double in_currentTime)
    {
        // A time to live of zero means the popup never expires. With StartTime 100 and TimeToLive
        // 5, a time of 105 is not yet timed out, and 105.5 is.
        if (TimeToLive == 0)
        {
            return false;
        }

        // the message will time out once the current time is passed the ( start time + time to live )
        if (in_currentTime > StartTime + TimeToLive)
        {
            return true;
        }

        return false;
    }
}
