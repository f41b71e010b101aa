// Stand-in for UnityEngine.Rigidbody2D: holds the body's values; there is no solver, so nothing
// moves it. AddForce and AddTorque change the velocities at once, as one fixed step of the force
// would: dv = force * Time.fixedDeltaTime / mass, and dw = torque * Time.fixedDeltaTime / mass
// (the moment of inertia is taken as the mass).
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public bool isKinematic;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float angularDrag = 0.05f;
        public Vector2 centerOfMass;
        public bool fixedAngle;

        public void AddForce(Vector2 force)
        {
            if (isKinematic || mass <= 0f)
                return;
            velocity += force * (Time.fixedDeltaTime / mass);
        }

        public void AddTorque(float torque)
        {
            if (isKinematic || fixedAngle || mass <= 0f)
                return;
            angularVelocity += torque * Time.fixedDeltaTime / mass;
        }
    }
}
