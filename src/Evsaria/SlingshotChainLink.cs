/*
 * Passes 2D physics contacts with objects tagged "Ball" to the Slingshot on its grandparent.
 * Entering and leaving a trigger adds or removes one from the slingshot's in-range count, and a
 * solid collision marks that the ball touched the chain.
 */
using UnityEngine;

namespace Evsaria {
	public class SlingshotChainLink : MonoBehaviour {
		private Slingshot m_Slingshot;

		public SlingshotChainLink() {
		}

		// Use this for initialization
		private void Start () {
			m_Slingshot = transform.parent.parent.GetComponent<Slingshot>();
		}

		private void OnTriggerEnter2D(Collider2D collider_) {
			if (collider_.tag == "Ball") {
				m_Slingshot.UpdateBallInRangeRefCount(1, collider_.GetComponent<Ball>());
			}
		}

		private void OnTriggerExit2D(Collider2D collider_) {
			if (collider_.tag == "Ball") {
				m_Slingshot.UpdateBallInRangeRefCount(-1, collider_.GetComponent<Ball>());
			}
		}

		private void OnCollisionEnter2D(Collision2D collision_) {
			if (collision_.collider.tag == "Ball") {
				m_Slingshot.BallCollidedWithChain(collision_.collider.GetComponent<Ball>());
			}
		}
	}
}
