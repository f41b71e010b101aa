/*
 * Each LateUpdate, in edit mode too, places the object at its parent's world position plus a fixed
 * world-space offset.
 */
using UnityEngine;

namespace Lanviria
{
    [ExecuteInEditMode]
    public class FixedWorldOffsetFromParent : MonoBehaviour
    {
        /// <summary>
        /// Added in world space, so the parent's rotation and scale do not affect it.
        /// </summary>
        public Vector3 offset;

        void LateUpdate()
        {
            if (transform.parent != null)
            {
                transform.position = transform.parent.position + offset;
            }
        }
    }
}
