/*
 * Child collider of a KillBox that kills a Ball-tagged body on first contact, naming the parent
 * KillBox as capturer.
 */
using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class KillBoxCore : MonoBehaviour
{
	private KillBox m_KillBox;
	//-------------------------------------------------------------------------
	private void Start()
	{
		m_KillBox = transform.parent.GetComponent<KillBox>();
	}
	
	//-------------------------------------------------------------------------
	private void OnCollisionEnter2D(Collision2D collision_)
	{
		if (collision_.collider.tag == "Ball")
		{
			Ball ball = collision_.collider.gameObject.GetComponent<Ball>();
			
			if (ball != null)
			{
				// Invincibility is tested first, so the && skips the control-state change for an
				// invincible ball.
				if(!ball.GetIsInvincible() && Game.instance.ChangeControlState(Game.ControlState.Captured)){
					ball.capturerToy = m_KillBox;
					ball.SetPlayerControlledPosition(ball.transform.position);
					ball.Die();
				}
			}
		}
	}
}
///! @}
}
