/*
 * Kills a non-invincible Ball on first contact, freezes its body and position, and plays this
 * object's "Kill" effects.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class KillerContact : Toy
{
	void OnCollisionEnter2D(Collision2D collision_)
	{
		if (collision_.collider.tag == "Ball")
		{
			Ball ball = collision_.collider.gameObject.GetComponent<Ball>();
			
			if (ball != null)
			{
				// Short-circuits, so an invincible ball never asks Game for the Captured state.
				if(!ball.GetIsInvincible() && Game.instance.ChangeControlState(Game.ControlState.Captured)){
					ball.capturerToy = this;
					ball.rigidbody2D.isKinematic = true;
					ball.SetPlayerControlledPosition(ball.transform.position);
					ball.Die();
					PresentationEffect.TriggerAll(gameObject, "Kill");
				}
			}
		}
	}
}
///! @}
}
