using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the controller's alerts (a title, a message and an OK button) on the overlay layer, one at
/// a time in the order they were raised; an alert is shown only while this member holds control of
/// the layer, so alerts raised under a loading screen wait until it is gone.
/// </summary>
class AlertManager : ICH_LayerMember
{
	private readonly CH_LayerManager m_layerManager;
	private readonly GameObject m_overlayAnchor;
	private bool m_hasLayerControl = false;

	//! alerts waiting to be shown, title and message; index 0 is shown next
	private readonly List<KeyValuePair<string, string>> m_alerts = new List<KeyValuePair<string, string>>();

	//! the alert on screen and its popup
	private KeyValuePair<string, string> m_currentAlert;
	private BasePopupContainer m_currentPopup = null;

	internal AlertManager(CH_LayerManager layerManager, GameObject overlayAnchor)
	{
		m_layerManager = layerManager;
		m_overlayAnchor = overlayAnchor;

		m_layerManager.AddMember(this);
	}

	/// <summary>
	/// Queues an alert; one with the same title and message that is still waiting is not queued
	/// twice.
	/// </summary>
	internal void CreateAlert(string title, string message)
	{
		KeyValuePair<string, string> alert = new KeyValuePair<string, string>(
			title != null ? title : string.Empty, message != null ? message : string.Empty);

		if (!m_alerts.Contains(alert))
		{
			m_alerts.Add(alert);
		}
	}

	internal void Update()
	{
		// the alert that was closed is removed
		if (m_currentPopup != null && m_currentPopup.Closed())
		{
			m_currentPopup.Destroy();
			m_currentPopup = null;
		}

		if (m_currentPopup == null && m_alerts.Count > 0)
		{
			if (m_hasLayerControl || m_layerManager.CanTakeControl(this))
			{
				if (!m_hasLayerControl)
				{
					m_layerManager.TakeControl(this);
				}

				m_currentAlert = m_alerts[0];
				m_alerts.RemoveAt(0);

				m_currentPopup = new BasePopupContainer(m_overlayAnchor, 0, true, false, m_currentAlert.Key, m_currentAlert.Value);
				CUtilities.SetLayerRecursively(m_currentPopup.PopupObject.gameObject, (int)CommonValues.DisplayLayers.ControllerOverlay);
			}
		}

		// control is given back as soon as no alert is on screen
		if (m_currentPopup == null && m_hasLayerControl)
		{
			m_layerManager.ResignControl(this);
		}
	}

	#region ICH_LayerMember
	public CH_LayerManager.PriorityLevel LayerPriority
	{
		get { return CH_LayerManager.PriorityLevel.CommonPopup; }
	}

	public bool HasLayerControl
	{
		get { return m_hasLayerControl; }
	}

	/// <summary>
	/// An alert still open when control is taken away is closed and put back at the front of the
	/// queue, so it is shown again once control returns.
	/// </summary>
	public void LostLayerControl()
	{
		m_hasLayerControl = false;

		if (m_currentPopup != null && !m_currentPopup.Closed())
		{
			m_currentPopup.PrepareToClose();
			m_alerts.Insert(0, m_currentAlert);
		}
	}

	public void TakeLayerControl()
	{
		m_hasLayerControl = true;
	}

	public bool StillRequiresControl()
	{
		return m_currentPopup != null || m_alerts.Count > 0;
	}
	#endregion
}
