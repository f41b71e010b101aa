// Stand-in for Unity's 2D joints (HingeJoint2D, SliderJoint2D) and their motor and limits: they
// hold their values; there is no solver to drive the bodies.
namespace UnityEngine
{
    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public struct JointAngleLimits2D
    {
        public float min;
        public float max;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useMotor;
        public JointMotor2D motor;
        public bool useLimits;
        public JointAngleLimits2D limits;
    }

    public class SliderJoint2D : AnchoredJoint2D
    {
        public bool useMotor;
        public JointMotor2D motor;
    }
}
