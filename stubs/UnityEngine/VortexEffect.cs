// Stand-in for Unity Standard Assets' VortexEffect image effect: holds its angle, radius and centre.
using UnityEngine;

public class VortexEffect : MonoBehaviour
{
    public Vector2 radius = new Vector2(0.4f, 0.4f);
    public float angle = 50f;
    public Vector2 center = new Vector2(0.5f, 0.5f);
}
