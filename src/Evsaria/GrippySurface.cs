/*
 * Scales the velocity and spin of any body touching this collider by m_VelocityScalar on every
 * physics step of contact, with no speed threshold.
 */
using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class GrippySurface : MonoBehaviour
{
	[SerializeField]
	private float m_VelocityScalar = 0.9f;
	
	//-------------------------------------------------------------------------
	void OnCollisionStay2D(Collision2D collision_)
	{
		if (collision_.collider.rigidbody2D != null)
		{
			collision_.collider.rigidbody2D.velocity *= m_VelocityScalar;
			collision_.collider.rigidbody2D.angularVelocity *= m_VelocityScalar;
		}
	}
}
///! @}
}
