using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares one display layer - a UI camera that draws one layer, and the anchor that the members'
/// objects are put under - between the members that show things on it (loading screens, alerts,
/// confirm popups). One member has control at a time: a member takes it over a member of lower
/// priority, or over one that no longer requires it, and when the controlling member resigns, the
/// registered member of highest priority that still requires control is granted it. The layer's
/// camera is on only while a member has control.
/// </summary>
internal class CH_LayerManager
{
	//! higher values take control over lower ones
	internal enum PriorityLevel
	{
		CommonPopup = 0,
		ControllerLoading = 1,
	}

	private readonly UICamera m_camera;
	private readonly UIAnchor m_anchor;
	private readonly CommonValues.DisplayLayers m_displayLayer;

	//! members that wait to be granted control when it is free
	private readonly List<ICH_LayerMember> m_members = new List<ICH_LayerMember>();
	private ICH_LayerMember m_controllingMember = null;

	internal CH_LayerManager(UICamera camera, UIAnchor anchor, CommonValues.DisplayLayers displayLayer)
	{
		m_camera = camera;
		m_anchor = anchor;
		m_displayLayer = displayLayer;

		// the layer's camera draws only its own layer
		if (m_camera != null && m_displayLayer != CommonValues.DisplayLayers.None)
		{
			Camera cam = m_camera.GetComponent<Camera>();
			if (cam != null)
			{
				cam.cullingMask = 1 << (int)m_displayLayer;
			}
		}
	}

	/// <summary>
	/// Registers a member that asks for control by itself (CanTakeControl, TakeControl) and is
	/// granted control when it becomes free while it still requires it.
	/// </summary>
	internal void AddMember(ICH_LayerMember member)
	{
		if (member != null && !m_members.Contains(member))
		{
			m_members.Add(member);
		}
	}

	/// <summary>
	/// True when the member may take control now: nobody has it, the member has it already, the
	/// member in control no longer requires it, or it has a lower priority.
	/// </summary>
	internal bool CanTakeControl(ICH_LayerMember member)
	{
		if (m_controllingMember == null || m_controllingMember == member)
		{
			return true;
		}
		if (!m_controllingMember.StillRequiresControl())
		{
			return true;
		}
		return member.LayerPriority > m_controllingMember.LayerPriority;
	}

	/// <summary>
	/// Gives the member control, taking it from the member that had it.
	/// </summary>
	internal void TakeControl(ICH_LayerMember member)
	{
		if (member == null)
		{
			return;
		}
		if (m_controllingMember != member)
		{
			ICH_LayerMember previous = m_controllingMember;
			m_controllingMember = member;
			if (previous != null)
			{
				previous.LostLayerControl();
			}
		}
		member.TakeLayerControl();
		EnableLayer(true);
	}

	/// <summary>
	/// The member gives up control; it goes to the waiting member of highest priority, or the
	/// layer is switched off when no member requires it.
	/// </summary>
	internal void ResignControl(ICH_LayerMember member)
	{
		if (member == null)
		{
			return;
		}
		if (m_controllingMember == member)
		{
			m_controllingMember = null;
		}
		member.LostLayerControl();

		if (m_controllingMember == null)
		{
			ICH_LayerMember next = null;
			for (int i = 0; i < m_members.Count; i++)
			{
				ICH_LayerMember candidate = m_members[i];
				if (candidate != member && candidate.StillRequiresControl() &&
					(next == null || candidate.LayerPriority > next.LayerPriority))
				{
					next = candidate;
				}
			}

			if (next != null)
			{
				TakeControl(next);
			}
			else
			{
				EnableLayer(false);
			}
		}
	}

	/// <summary>
	/// Switches the layer's camera on or off; when on, everything under the anchor is put on the
	/// layer, so objects that the members have just parented there are drawn.
	/// </summary>
	private void EnableLayer(bool enable)
	{
		if (enable && m_anchor != null && m_displayLayer != CommonValues.DisplayLayers.None)
		{
			CUtilities.SetLayerRecursively(m_anchor.gameObject, (int)m_displayLayer);
		}
		if (m_camera != null)
		{
			m_camera.gameObject.SetActive(enable);
		}
	}
}
