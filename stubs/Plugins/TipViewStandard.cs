// Stands in for the tooltip UI kit's TipViewStandard: the tooltip view that shows a PaperDollInfo in its labels.
using UnityEngine;

public class TipViewStandard : MonoBehaviour
{
	private PaperDollInfo m_info;

	/// <summary>
	/// Shows the slot: its name in the view's first UILabel (child or own) and its description in the second.
	/// </summary>
	public void UpdatePaperDoll(PaperDollInfo info)
	{
		m_info = info;
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		if (labels.Length > 0) {
			labels[0].text = m_info.tryGetAttribute("Name");
		}
		if (labels.Length > 1) {
			labels[1].text = m_info.tryGetAttribute("Description");
		}
	}
}
