/*
 * Turns a GameObject on a HingeJoint2D motor, either spinning at a constant m_Speed or swinging
 * back and forth across m_FlipFlopSpan. The swing comes in two forms. Linear reverses the motor at
 * fixed intervals, while EaseInOut sets the speed every physics step from a sine, so the motion
 * slows at each edge. Awake makes sure a Rigidbody2D and joint exist, and Start attaches the joint
 * to an ancestor body and sets the motion up. FixedUpdate drives the swing, and SetSpeed is the
 * single place the motor is written.
 */
using UnityEngine;


namespace Lanviria
{
  public class Spin2D : MonoBehaviour
  {
    [SerializeField]
    private float m_Speed = 100.0f;
    [SerializeField]
    protected FlipFlopMethod m_FlipFlopMethod = FlipFlopMethod.EaseInOut;
    [SerializeField]
    private float m_FlipFlopSpan = 100.0f;
    [SerializeField]
    private bool m_IsFlipFlop = false;
    /// <summary>
    /// Widens the joint limits just past half the span on each side.
    /// </summary>
    private float m_FlipFlopLimitFudge = 0.0001f;


    public enum FlipFlopMethod
    {
      Linear,
      EaseInOut
    }


    // private data
    private HingeJoint2D m_Joint;
    private float m_Timer;
    private float m_Duration;
    private float m_HalfSpan;
    private static float m_TwoPi;
    private float m_Theta;
    private float m_ThetaRate;
    private float m_PrevSin;


    private void Awake()
    {
      // When the component starts disabled, this setup is skipped and Start performs it instead.
      if (enabled) {
        // add the required rigidbody
        if (!rigidbody2D) {
          Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
        }

        // setup the rigidbody
        rigidbody2D.gravityScale = 0.0f;
        if (m_IsFlipFlop) {
          rigidbody2D.mass = 1000.0f;
        }
        else {
          rigidbody2D.mass = 10000.0f;
        }
        rigidbody2D.angularDrag = 0.0f;

        // add the required hinge joint
        m_Joint = GetComponent<HingeJoint2D>();
        if (!m_Joint) {
          m_Joint = gameObject.AddComponent<HingeJoint2D>();
        }

        // With no connected body, the anchor is a world position, so the pivot is where the object
        // stands now.
        m_Joint.connectedAnchor = transform.position;
      }
    }

    private void Start()
    {
      // Awake skips the setup while the component is disabled; enabled later, it sets up here.
      if (!m_Joint) {
        Awake();
      }

      // determine our body to connect to
      Rigidbody2D rigidbody = Helpers.GetAncestorRigidbody2D(transform);
      if (rigidbody) {
        m_Joint.connectedBody = rigidbody;

        // Once attached to an ancestor body, the anchor is in that body's local space, and zero
        // puts the pivot at its origin.
        m_Joint.connectedAnchor = Vector3.zero;
      }

      // setup our state
      this.rigidbody2D.centerOfMass = Vector2.zero;

      // setup our joint
      m_Joint.enabled = false;
      if (m_IsFlipFlop) {
        // Limits and Timer
        m_Duration = m_FlipFlopSpan / Mathf.Abs(m_Speed);
        var limits_ = new JointAngleLimits2D();
        // A span of 100 gives limits from -50.0001 to 50.0001.
        limits_.min = -m_FlipFlopSpan * 0.5f - m_FlipFlopLimitFudge;
        limits_.max = m_FlipFlopSpan * 0.5f + m_FlipFlopLimitFudge;
        m_Joint.limits = limits_;
        m_Joint.useLimits = true;

        switch (m_FlipFlopMethod) {
          case FlipFlopMethod.Linear:
          // The swing starts at the center, so the first reversal comes after half a sweep. At
          // speed 100 and span 100, that is 0.5 s and 50 degrees, reaching the edge.
          m_Timer = m_Duration * 0.5f;
          SetSpeed(m_Speed);
          break;

          case FlipFlopMethod.EaseInOut:
          // The sine rises from 0 and falls from PI, so the starting phase makes the first motion
          // follow the sign of m_Speed.
          m_Theta = m_Speed > 0.0f ? 0.0f : Mathf.PI;
          // Half a sine cycle covers one sweep, so the angle follows halfSpan times sin(theta).
          // With span 100 and duration 1, that is 50·sin(PI·t).
          m_ThetaRate = Mathf.PI / m_Duration;
          m_PrevSin = 0.0f;
          m_HalfSpan = m_FlipFlopSpan * 0.5f;
          m_TwoPi = Mathf.PI * 2.0f;
          break;

          default:
          break;
        }
      }
      else {
        SetSpeed(m_Speed);
      }
      m_Joint.enabled = true;
    }

    public void SetSpeed(float speed_)
    {
      // Kept as the speed Start applies, so a speed set before Start holds.
      m_Speed = speed_;
      var motor_ = m_Joint.motor;
      // Infinite torque lets the motor hold the requested speed whatever the load.
      motor_.maxMotorTorque = float.PositiveInfinity;
      motor_.motorSpeed = speed_;
      m_Joint.motor = motor_;
    }

    public void FixedUpdate()
    {
      if (m_IsFlipFlop) {
        switch (m_FlipFlopMethod) {
          case FlipFlopMethod.Linear:
          {
            // After the first half sweep, reversals come every full m_Duration.
            m_Timer -= Time.fixedDeltaTime;
            if (m_Timer <= 0.0f) {
              // flip spin direction and reset timer
              m_Timer = m_Duration;
              m_Speed = -m_Speed;
              SetSpeed(m_Speed);
            }
          }
          break;

          case FlipFlopMethod.EaseInOut:
          {
            m_Theta += m_ThetaRate * Time.fixedDeltaTime;
            // Wrapping the phase leaves the sine unchanged and keeps theta from growing without
            // bound.
            if (m_Theta > m_TwoPi) {
              m_Theta -= m_TwoPi;
            }
            float sin = Mathf.Sin(m_Theta);
            // The target angle's change over this step, divided by the step time, gives the motor
            // speed needed to reach the next point on the sine.
            float delta = (sin - m_PrevSin) * m_HalfSpan;
            float speed = delta / Time.fixedDeltaTime;
            SetSpeed(speed);
            m_PrevSin = sin;
          }
          break;

          default:
          break;
        }
      }
    }
  }
}
