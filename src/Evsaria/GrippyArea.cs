/*
 * While a body stays inside this trigger, its linear and angular velocity are scaled down each
 * physics step. With 0.9, ten steps leave about 0.35 of the speed.
 */
using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class GrippyArea : MonoBehaviour
{
	[SerializeField]
	private float m_VelocityScalar = 0.9f;
	
	//-------------------------------------------------------------------------
	private float m_MinSpeedThreshold;
	
	//-------------------------------------------------------------------------
	void OnTriggerStay2D(Collider2D other_)
	{
		if (other_.rigidbody2D != null)
		{
			// Squared on both sides, so the magnitude is compared without a square root.
			if (other_.rigidbody2D.velocity.sqrMagnitude > m_MinSpeedThreshold * m_MinSpeedThreshold)
				other_.rigidbody2D.velocity *= m_VelocityScalar;
			
			other_.rigidbody2D.angularVelocity *= m_VelocityScalar;
		}
	}
}
///! @}
}
