/*
 * Forwards press and release on this slider to the HudGuiCameraPan two levels up the hierarchy,
 * which starts or ends camera dragging.
 */
using UnityEngine;

namespace Evsaria
{
public class HudGuiCameraPanSlider : MonoBehaviour
{
	private HudGuiCameraPan m_Owner;

	private void Awake()
	{
		m_Owner = base.transform.parent.parent.GetComponent<HudGuiCameraPan>();
	}

	private void OnPress(bool isPressed_)
	{
		Lanviria.Helpers.Log("OnPress");
		if (isPressed_)
		{
			m_Owner.InteractionStarted();
		}
		else
		{
			m_Owner.InteractionFinished();
		}
	}
}
}
