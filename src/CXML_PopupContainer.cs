using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues the XML popups and shows them one at a time over the overlay anchor, while it holds
/// control of the popup layer.
/// </summary>
class CXML_PopupContainer : ICH_LayerMember
{
	private CController m_controller;
	private CH_LayerManager m_layerManager;
	private GameObject m_anchor;
	private bool m_hasLayerControl = false;

	private CXML_Popup m_currentPopup = null;
	private List<CXML_Popup> m_popups = new List<CXML_Popup>();

	internal CXML_PopupContainer(CController controller, CH_LayerManager layerManager, GameObject anchor)
	{
		m_controller = controller;
		m_layerManager = layerManager;
		m_anchor = anchor;
		m_layerManager.AddMember(this);
	}

	internal void AddPopup(CXML_Popup popup)
	{
		popup.SetContainer(this);
		m_popups.Add(popup);
	}

	/// <summary>
	/// The popups shown and waiting.
	/// </summary>
	internal int popupCount()
	{
		int count = m_popups.Count;
		if (m_currentPopup != null)
		{
			count++;
		}
		return count;
	}

	/// <summary>
	/// Drops the waiting popups with that ID and closes the one on screen if it has it.
	/// </summary>
	internal void ClosePopup(int popupID)
	{
		for (int i = m_popups.Count - 1; i >= 0; i--)
		{
			if (m_popups[i].PopupID == popupID)
			{
				m_popups.RemoveAt(i);
			}
		}
		if (m_currentPopup != null && m_currentPopup.PopupID == popupID)
		{
			m_currentPopup.Close();
			DestroyCurrentPopup();
		}
	}

	private void DestroyCurrentPopup()
	{
		m_currentPopup.Destroy();
		m_currentPopup = null;
	}

	internal void Update()
	{
		if (m_currentPopup != null && m_currentPopup.Closed())
		{
			DestroyCurrentPopup();
			// The HUD takes taps again once no popup is left, as when the server closes one.
			if (popupCount() == 0 && m_controller.m_game != null && m_controller.m_game.m_hud != null)
			{
				m_controller.m_game.m_hud.enableClickableLayer(true);
			}
		}

		if (m_currentPopup == null && m_popups.Count > 0)
		{
			if (m_hasLayerControl == true || m_layerManager.CanTakeControl(this) == true)
			{
				if (m_hasLayerControl == false)
				{
					m_layerManager.TakeControl(this);
				}
				m_currentPopup = m_popups[0];
				m_popups.RemoveAt(0);
				m_currentPopup.Show(m_anchor);
			}
		}

		if (m_currentPopup == null && m_hasLayerControl == true)
		{
			m_layerManager.ResignControl(this);
		}
	}

	public CH_LayerManager.PriorityLevel LayerPriority
	{
		get { return CH_LayerManager.PriorityLevel.CommonPopup; }
	}

	public bool HasLayerControl
	{
		get { return m_hasLayerControl; }
	}

	/// <summary>
	/// A popup on screen when control is lost is taken down and shown again once control returns.
	/// </summary>
	public void LostLayerControl()
	{
		m_hasLayerControl = false;
		if (m_currentPopup != null && m_currentPopup.Closed() == false)
		{
			m_currentPopup.Destroy();
			m_popups.Insert(0, m_currentPopup);
			m_currentPopup = null;
		}
	}

	public void TakeLayerControl()
	{
		m_hasLayerControl = true;
	}

	public bool StillRequiresControl()
	{
		return popupCount() > 0;
	}
}
