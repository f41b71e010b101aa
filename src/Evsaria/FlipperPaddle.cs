/*
 * Configures the paddle's hinge motor and angle limits for a left or right paddle, and exposes the
 * motor switch as isFlipping. Init disables the joint while it configures it, keeps the existing
 * max torque and then re-enables the joint. Init must run before isFlipping is used.
 */
using UnityEngine;

namespace Evsaria
{
	public class FlipperPaddle : MonoBehaviour
	{
		private HingeJoint2D m_HingeJoint;
		
		#region Functionality
		public bool isFlipping {
			get {
				return m_HingeJoint.useMotor;
			}
			set {
				m_HingeJoint.useMotor = value;
			}
		}
 
		public void Init( bool isLeftSide_, float pressedAngle_, float restAngle_, float motorSpeed_ )
		{
			m_HingeJoint = GetComponent< HingeJoint2D >();
			m_HingeJoint.enabled = false;
			
			JointMotor2D motor = new JointMotor2D();
			motor.maxMotorTorque = m_HingeJoint.motor.maxMotorTorque;
			
			JointAngleLimits2D limits = new JointAngleLimits2D();
			
			// Left paddles negate the speed and the angles; e.g. pressed 45 and rest -25 give
			// limits of -45 to 25 and a speed of -1000, while a right paddle gets 45 to -25 and
			// 1000.
			if( isLeftSide_ ) {
				motor.motorSpeed = - motorSpeed_;
				limits.min = - pressedAngle_;
				limits.max = - restAngle_;
				m_HingeJoint.connectedAnchor = transform.position;
			}
			else {
				transform.localScale = new Vector3( - transform.localScale.x, transform.localScale.y, transform.localScale.z );
				motor.motorSpeed = motorSpeed_;
				limits.min = pressedAngle_;
				limits.max = restAngle_;
				m_HingeJoint.connectedAnchor = new Vector2(
					transform.position.x - ( transform.localPosition.x * 2 ),
					transform.position.y );
			}
			
			m_HingeJoint.motor = motor;
			m_HingeJoint.limits = limits;
			m_HingeJoint.enabled = true;
		}
		#endregion
	}
}
