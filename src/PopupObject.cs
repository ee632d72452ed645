using UnityEngine;

/// <summary>
/// The component on the root of a popup view (Prefabs/pnlConfirmPopup): it fills the title and
/// text labels and passes the presses of its OK and Cancel buttons to the callbacks and to the
/// container that owns the popup.
/// </summary>
class PopupObject : MonoBehaviour
{
	internal UIEventListener.VoidDelegate OkCallBack;
	internal UIEventListener.VoidDelegate CancelCallBack;

	private BasePopupContainer m_container;
	private GameObject m_okButton;
	private GameObject m_cancelButton;

	/// <summary>
	/// A confirm-only popup shows just the OK button, labelled "OK" instead of "Yes".
	/// </summary>
	internal void SetUp(BasePopupContainer container, bool confirmOnly, string title, string text)
	{
		m_container = container;
		transform.Find("Title").GetComponent<UILabel>().text = title;
		transform.Find("Text").GetComponent<UILabel>().text = text;

		m_okButton = transform.Find("OkButton").gameObject;
		m_cancelButton = transform.Find("CancelButton").gameObject;
		m_okButton.transform.Find("Label").GetComponent<UILabel>().text = confirmOnly ? "OK" : "Yes";
		m_cancelButton.SetActive(!confirmOnly);

		UIEventListener.Get(m_okButton).onClick = OkPressed;
		UIEventListener.Get(m_cancelButton).onClick = CancelPressed;
	}

	private void OkPressed(GameObject go)
	{
		if (OkCallBack != null)
		{
			OkCallBack(go);
		}
		m_container.ButtonPressed();
	}

	private void CancelPressed(GameObject go)
	{
		if (CancelCallBack != null)
		{
			CancelCallBack(go);
		}
		m_container.ButtonPressed();
	}
}
