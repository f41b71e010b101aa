using UnityEngine;

/// <summary>
/// Moves the object back and forth along its local right axis, easing at both ends.
/// </summary>
public class PingPonger : MonoBehaviour
{
    public float m_Rate = 0.5f;

    [SerializeField]
    private float m_StartOffsetX = -20.0f;
    [SerializeField]
    private float m_EndOffsetX = 20.0f;
    [SerializeField]
    private float m_Parameter = 0.5f;

    private Vector3 m_StartPos;
    private Vector3 m_EndPos;
    private float m_Theta;
    private Vector3 m_ConnectionVector;

    //==========================================
    // START
    //==========================================
    void Start()
    {
        // This will be how are value is scaled
        m_Theta = Mathf.PI * m_Parameter;

        // Calculate the positions
        m_StartPos = transform.position + ((-transform.right) * m_StartOffsetX);
        // The offsets are applied along -right. With -20 and 20, the start is 20 units along right
        // and the end is 20 units along -right.
        m_EndPos = transform.position + ((-transform.right) * m_EndOffsetX);

        // Then see what our connection vector is
        m_ConnectionVector = m_EndPos - m_StartPos;

        Debug.LogWarning("PingPonger.cs is depricated!  Please use PingPonger2D instead");
    }

    //==========================================
    // FIXED UPDATE
    //==========================================
    void FixedUpdate()
    {
        // Increment our parameter
        m_Theta += m_Rate * Time.deltaTime;

        // Keep it positive
        float theta2Pi = 2.0f * Mathf.PI;
        // Wraps theta into 0..2π. A parameter of 0.5 starts theta at π/2, where cos is 0, so the
        // object starts at the midpoint.
        if (m_Theta > theta2Pi)
        {
            m_Theta -= theta2Pi;
        }

        // Cosine creates the S-curve that makes the object slow down at the ends
        float cosineValue = Mathf.Cos(m_Theta);

        // Reposition from -1 to 1 to 0 to 1
        float cos10 = (cosineValue + 1.0f) * 0.5f;

        // Use the fraction to scale the connection vector
        Vector3 cvScaled = cos10 * m_ConnectionVector;

        // Finally find the new location along the path
        Vector3 newPos = m_StartPos + cvScaled;

        // Keep physics from fighting the scripted movement
        if (rigidbody2D != null)
        {
            rigidbody2D.isKinematic = true;
        }

        // And set our phantom pin object to move like the flypaper
        transform.position = newPos;
    }
}
