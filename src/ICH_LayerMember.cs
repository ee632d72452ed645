using UnityEngine;


internal interface ICH_LayerMember
{
	/// <summary>
	/// The priority is read-only here, so each member decides its own layer priority.
	/// </summary>
	CH_LayerManager.PriorityLevel LayerPriority { get; }
	bool					HasLayerControl { get; }

	//! called by CH_LayerManager to revoke this layers control
	void LostLayerControl();

	//! called by CH_LayerManager to grant this layer control
	void TakeLayerControl();

	//! called by CH_LayerManager to check if this layer should be granted control or not
	bool StillRequiresControl();
}
