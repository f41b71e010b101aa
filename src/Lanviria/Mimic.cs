/*
 * Makes its GameObject copy the world position and rotation of a target Transform every frame;
 * scale is not copied.
 */
using UnityEngine;

namespace Lanviria
{
  public class Mimic : MonoBehaviour 
  { //---------------------------------------------------------------------//
    // Editor Variables
    //---------------------------------------------------------------------//
    [SerializeField]
    private Transform         m_MimicTarget;

    //---------------------------------------------------------------------//
    // Methods (Private)
    //---------------------------------------------------------------------//
    void LateUpdate() 
    { transform.position = m_MimicTarget.position;
      // LateUpdate runs after every Update, so moves the target made this frame are already
      // included.
      transform.rotation = m_MimicTarget.rotation;
    }
  }
}
