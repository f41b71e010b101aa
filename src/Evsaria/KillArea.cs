/*
 * Kills a ball entering this trigger once Game accepts the Captured state, freezing it in place
 * first; it logs a warning on every entry.
 */
using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class KillArea : Toy 
{
	void OnTriggerEnter2D(Collider2D other_)
	{
		Debug.LogWarning("KillArea is depricated.  Use KillerContact instead");
		
		Ball ball = other_.gameObject.GetComponent<Ball>();
		
		if (ball != null)
		{
			if(Game.instance.ChangeControlState(Game.ControlState.Captured)){
				// Capturer, kinematic body and fixed position are all set before Die runs.
				ball.capturerToy = this;			
				ball.rigidbody2D.isKinematic = true;
				ball.SetPlayerControlledPosition(ball.transform.position);
				ball.Die();
			}
		}
	}
}
///! @}
}
