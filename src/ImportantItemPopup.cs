using UnityEngine;

/// <summary>
/// The component of the view "Prefabs/objImportantItemPopup": asks whether an important item
/// should really be sold, dropped, traded or attached. It shows a header and a text from the
/// item manager's string table, the item's icon and name, and Yes and No buttons, whose answer
/// goes to the page that opened it together with the item.
/// Children it uses: lblHeader, lblBody, lblItemName (UILabel), imgItem (UITexture), btnYes,
/// btnNo.
/// </summary>
public class ImportantItemPopup : MonoBehaviour, IButtonHandler
{
	private IImportantItemPopupHandler m_handler;
	private CItem m_item;
	private GameObject m_btnYes;
	private GameObject m_btnNo;

	internal void SetData(IImportantItemPopupHandler handler, CItemManager itemManager, CItem item, CItemManager.STRING_IDS headerID, CItemManager.STRING_IDS bodyID, GENDER gender)
	{
		m_handler = handler;
		m_item = item;

		m_btnYes = CUtilities.RecursiveFind(gameObject, "btnYes");
		m_btnNo = CUtilities.RecursiveFind(gameObject, "btnNo");

		SetLabel("lblHeader", itemManager.GetStringForID(headerID));
		SetLabel("lblBody", itemManager.GetStringForID(bodyID));

		string iconName = string.Empty;
		string itemName = string.Empty;
		if (item != null && item.m_itemTemplate != null)
		{
			iconName = item.m_itemTemplate.getIconImage(gender);
			itemName = item.getItemName();
		}
		SetLabel("lblItemName", itemName);

		GameObject imgItem = CUtilities.RecursiveFind(gameObject, "imgItem");
		if (imgItem != null && imgItem.GetComponent<UITexture>() != null && iconName.Length > 0)
		{
			imgItem.GetComponent<UITexture>().mainTexture = Resources.Load("Icons/" + iconName) as Texture2D;
		}

		CUtilities.SetUpButtonManager(this);
	}

	private void SetLabel(string childName, string text)
	{
		GameObject child = CUtilities.RecursiveFind(gameObject, childName);
		if (child != null && child.GetComponent<UILabel>() != null)
		{
			child.GetComponent<UILabel>().text = (text != null) ? text : string.Empty;
		}
	}

	internal void Destroy()
	{
		GameObject.Destroy(gameObject);
	}

	#region IButtonHandler
	public GameObject ButtonContainingObject
	{
		get { return gameObject; }
	}

	public void ButtonPressed(GameObject button)
	{
		if (m_handler == null)
		{
			return;
		}
		if (button == m_btnYes)
		{
			m_handler.ImportantItemPopup_YesPressed(m_item);
		}
		else if (button == m_btnNo)
		{
			m_handler.ImportantItemPopup_NoPressed(m_item);
		}
	}
	#endregion
}
