/// <summary>
/// Popup handler.
/// This scripts informs the far above laying item-, skill- and premium popups when
/// something is pressed or leaved.
/// Please beaware that single-/duallayouts uses a mirrored popup for the scrolling items
/// from one of the show main gameobjects.
/// </summary>
using UnityEngine;

public class PopupHandler : MonoBehaviour
{
	internal  CItemPopup m_itemPopup;
	internal  CSkillPopup m_skillPopup;
	internal  CPremiumItemPopup m_premiumPopup;

	private void Start () {
	}

	private void Update () {
	}

	/// <summary>
	/// Every popup that has been set gets the press, and one that was never set or was cleared with
	/// null is skipped, so several popups can be attached at once.
	/// </summary>
	private void OnPress(bool up) {
		if (m_itemPopup!=null) m_itemPopup.popupPressed(up);
		if (m_skillPopup!=null) m_skillPopup.popupPressed(up);
		if (m_premiumPopup!=null) m_premiumPopup.popupPressed(up);
	}

	/// <summary>
	/// Drags follow the same rule as presses: each attached popup is told, and the unset ones are
	/// skipped.
	/// </summary>
	private void OnDrag() {
		if (m_itemPopup!=null) m_itemPopup.popupDragged();
		if (m_skillPopup!=null) m_skillPopup.popupDragged();
		if (m_premiumPopup!=null) m_premiumPopup.popupDragged();
	}

	internal void setItemPopup(CItemPopup itemPopup) {
		m_itemPopup = itemPopup;
	}
		
	internal void setSkillPopup(CSkillPopup skillPopup) {
		m_skillPopup = skillPopup;
	}

	internal void setPremiumItemPopup(CPremiumItemPopup premiumItemPopup) {
		m_premiumPopup = premiumItemPopup;
	}

	internal Vector3 getRelPointerOffset() {
		// The pointer's y is negated and z is always zero.
		return new Vector3( CGame.getPointerPos().x - gameObject.transform.localPosition.x + transform.localScale.x,
			-CGame.getPointerPos().y - gameObject.transform.localPosition.y + transform.localScale.y, 0.0f);
	}
}
