/*
 * Base for pooled HUD effects placed at a screen point, either a fixed point or a world object
 * projected into NGUI space each frame while Showing. Trigger picks the tracking source, positions
 * the object and then enters Showing. Showing activates the object, plays its presentation effects
 * and schedules its own removal after their length.
 */
using UnityEngine;

namespace Evsaria
{
public class HudGuiEffect : MonoBehaviour
{
	public enum State
	{
		None,
		Off,
		Showing
	}

	protected State m_State;

	[SerializeField]
	protected GameObject m_EffectsContainerGob;

	protected GameObject m_TrackingWorldGob;

	protected Vector3 m_TrackingNguiPos;

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		if (m_State == State.Showing)
		{
			UpdatePosition();
		}
	}

	protected virtual void UpdatePosition()
	{
		Vector3 nguiPos;
		// A tracked world object takes priority; the Vector3 overload clears it so the stored
		// position is used.
		if (m_TrackingWorldGob != null)
		{
			nguiPos = Lanviria.Helpers.WorldToNguiScreenPoint(m_TrackingWorldGob.transform.position);
		}
		else
		{
			nguiPos = m_TrackingNguiPos;
		}
		base.transform.position = nguiPos;
	}

	public void Trigger(GameObject trackingWorldGob_)
	{
		m_TrackingWorldGob = trackingWorldGob_;
		// Marks the fixed position as unused; if the given object is null, UpdatePosition falls
		// back to this invalid value.
		m_TrackingNguiPos = Lanviria.Helpers.INVALID_VECTOR3;
		UpdatePosition();
		ChangeState(State.Showing);
	}

	public void Trigger(Vector3 trackingNguiPos_)
	{
		m_TrackingNguiPos = trackingNguiPos_;
		m_TrackingWorldGob = null;
		UpdatePosition();
		ChangeState(State.Showing);
	}

	protected virtual bool ChangeState(State state_)
	{
		// Triggering an effect that is already Showing only moves it; its effects are not
		// restarted.
		if (m_State != state_)
		{
			m_State = state_;
			switch (m_State)
			{
			case State.Off:
				NGUITools.SetActive(base.gameObject, false);
				break;
			case State.Showing:
				NGUITools.SetActive(base.gameObject, true);
				TriggerAllEffects();
				break;
			}
			return true;
		}
		return false;
	}

	protected virtual void TriggerAllEffects()
	{
		float delay = Lanviria.PresentationEffect.TriggerAll(base.gameObject);
		base.gameObject.AddComponent<Lanviria.DelayedPoolableObjectSelfDestruct>().Trigger(delay);
	}
}
}
