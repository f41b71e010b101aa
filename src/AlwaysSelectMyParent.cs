using UnityEngine;

//--------------------------------------------------------------------------------
[AddComponentMenu("Select Parent/Always Select My Parent")]
public class AlwaysSelectMyParent : MonoBehaviour
{
}
