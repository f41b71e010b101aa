/*
 * Swings a 2D body back and forth along its own right axis across m_Span, following the sine of
 * the phase m_Theta. In SliderJoint style, Awake sets up a dynamic body on a motorized slider
 * joint, and FixedUpdate turns each step's change in sine position into a motor speed. In
 * Kinematic style, the body is kinematic and FixedUpdate writes its position directly. Awake does
 * the setup only while the component is enabled.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    /// <summary>
    /// PingPong-Example
    /// </summary>
    public class PingPong2D : MonoBehaviour
    {

		public enum Style
		{
			SliderJoint,
			Kinematic
		}

        [SerializeField]
        protected Style m_Style;

        [SerializeField]
        protected float m_Speed = 0.8f;

        [SerializeField]
        private float m_Span = 5.4f;

		[SerializeField]
		[Range(0.0f,1.0f)]
		private float m_StartingParameter = 0.5f;

		/// <summary>
		/// The sine's -1..1 range times this gives the offset from center, e.g. a span of 5.4 gives
		/// ±2.7.
		/// </summary>
		private float m_HalfSpan = 0.0f;

		static private float m_TwoPi;  // circular function over 2pi 

		/// <summary>
		/// Phase in radians, advanced by m_Speed per second and wrapped by 2π.
		/// </summary>
		private float m_Theta;

		private SliderJoint2D m_Joint;
		private JointMotor2D m_Motor;

		private Vector3 m_TargetPos; // for Kinematic style

		private Vector3 m_StartingPos;

		private bool m_IsSetUp;

        private void Awake()
        {
			if( enabled)
			{
				m_IsSetUp = true;
				m_TwoPi = Mathf.PI * 2.0f;

				m_HalfSpan = 0.5f * m_Span;

				if ( m_Style == Style.SliderJoint )
				{
					if ( rigidbody2D == null )
					{
						gameObject.AddComponent<Rigidbody2D>();
					}

					rigidbody2D.isKinematic              = false;
					rigidbody2D.fixedAngle               = true;
					rigidbody2D.gravityScale             = 0.0f;
					rigidbody2D.angularDrag              = 0.0f;
					rigidbody2D.mass = 1000.0f;

					m_Joint = gameObject.GetComponent<SliderJoint2D>();

					if ( m_Joint == null )
					{
						m_Joint = gameObject.AddComponent<SliderJoint2D>();
					}

				    m_Joint.enabled = false;

					m_Joint.anchor                 = transform.InverseTransformPoint( Vector3.zero );
					m_Joint.useMotor               = true;
					m_Motor                        = new JointMotor2D ();
					m_Motor.maxMotorTorque         = float.PositiveInfinity;
					m_Joint.motor                  = m_Motor;

					m_Joint.enabled = true;

					// The sine of this phase matches the starting parameter: 0 gives 1.5π (sine
					// -1, left end), 0.5 gives π (center), and 1 gives 0.5π (right end).
					m_Theta = 0.5f * Mathf.PI + Mathf.PI * ( 1.0f - m_StartingParameter );

					// move to starting pos
					m_StartingPos = transform.position + ( transform.right * ( -m_HalfSpan + ( m_StartingParameter * m_Span ) ) );
					transform.position = m_StartingPos;
				}
				else if ( m_Style == Style.Kinematic )
				{
					Helpers.LogWarning("Perf Warning: PingPong2D script on gameObject '" + gameObject.name + "' is in Kinematic mode.  Try using SliderJoint mode instead" );
					if ( rigidbody2D == null )
					{
						gameObject.AddComponent<Rigidbody2D>();
					}

					rigidbody2D.isKinematic              = true;
					rigidbody2D.fixedAngle               = true;
					rigidbody2D.gravityScale             = 0.0f;
					rigidbody2D.angularDrag              = 0.0f;
					rigidbody2D.mass = 10000.0f;

					m_Theta = 0.5f * Mathf.PI + Mathf.PI * ( 1.0f - m_StartingParameter );
					// Here the start is the center of the swing, because each step adds the sine
					// offset to it.
					m_StartingPos = transform.position;
					m_TargetPos = transform.position;
		    	}
		    }

        }

		private void Start()
		{
			// Awake skips the setup while the component is disabled; enabled later, it sets up here.
			if ( !m_IsSetUp )
			{
				Awake();
			}
		}
	
		protected void FixedUpdate()
		{

			if ( m_Style == Style.SliderJoint )
			{
				m_Theta += m_Speed * Time.deltaTime;

				// Taken before wrapping; since sine is periodic, the difference between the two
				// sines is unaffected.
				float lastTheta = ( m_Theta - ( m_Speed * Time.deltaTime ) );

				if ( m_Theta > m_TwoPi )
				{
					m_Theta -= m_TwoPi;
				}

				float sine_now = Mathf.Sin( m_Theta );
				float sine_pre = Mathf.Sin( lastTheta );

				float sine_delta = (sine_now - sine_pre) * m_HalfSpan;

				// Displacement this step divided by step time gives the axis speed the motor must
				// match.
				float durv = ( sine_delta / Time.deltaTime );

				m_Motor.motorSpeed = -durv * 56.5f;  // yes I know this is a magic number

				// JointMotor2D is a struct, so the edited copy must be assigned back for the joint
				// to see the new speed.
				m_Joint.motor = m_Motor;
			}
			else if ( m_Style == Style.Kinematic )
			{
				m_Theta += m_Speed * Time.deltaTime;

				if ( m_Theta > m_TwoPi )
				{
					m_Theta -= m_TwoPi;
				}

				float sine_now = Mathf.Sin( m_Theta );

				m_TargetPos = m_StartingPos + ( transform.right * sine_now * (m_HalfSpan));
				m_TargetPos.z = m_StartingPos.z;

				transform.position = m_TargetPos;

			}
		}
    }
}
