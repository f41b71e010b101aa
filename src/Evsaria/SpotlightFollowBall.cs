using UnityEngine;

//--------------------------------------------------------------------------------
// Issue
//
// this is just a slightly modified copy of the script in the spotlight prefab; this
// is a bandage because of an issue with the project NGUI version that needs to be
// evaluated for an upgrade down the road
// 
// NGUI references a game object tag variable that causes the shader object of the spotlight
// to render visual artifacts (all black), so this script removes that spotlight script 
// reference but keeps the tag attached to the spotlight game object

namespace Evsaria {
	/// <summary>
	/// Turns and stretches the spotlight so it points at the ball, easing toward the target each
	/// frame.
	/// </summary>
	public class SpotlightFollowBall : MonoBehaviour {

		//--------------------------------------------------------------------------------
		// tuning values
		private float m_FollowSpeed = 9f;
		private float m_MinScale = 0.3f;
		private float m_MinDist = 5f;
		private float m_DistScalar = 0.06f;

		//--------------------------------------------------------------------------------
		void Update() {
			
			Vector3 desiredUpDir;
			float desiredY;
			
			Ball ball = Game.instance.ball;
			
			if (ball != null) {
				// Uses the spotlight's own z so only the direction in the x-y plane counts.
				Vector3 ballPos = new Vector3(ball.transform.position.x, ball.transform.position.y, transform.position.z);
				
				// get up direction
				desiredUpDir = ballPos - transform.position;
				
				float dist = desiredUpDir.magnitude;
				// If the ball sits exactly on the spotlight, dist is 0 and this divides by zero.
				desiredUpDir /= dist;
				
				// get scale
				if (dist < m_MinDist) {
					desiredY = m_MinScale;
				}
				else {
					desiredY = dist * m_DistScalar;
				}
			}
			else {
				// if no ball, point down
				desiredUpDir = -Vector3.up;
				desiredY = 1f;
			}
			
			// interpolate between current and desired positions
			desiredUpDir = Vector3.Slerp(transform.up, desiredUpDir, Mathf.Clamp01(m_FollowSpeed * Time.deltaTime));
			desiredY = Mathf.Lerp(transform.localScale.y, desiredY, Mathf.Clamp01(m_FollowSpeed * Time.deltaTime));
			
			// apply
			transform.up = desiredUpDir;
			transform.localScale = new Vector3(transform.localScale.x, desiredY, transform.localScale.z);
		}
		
	}
	
}
