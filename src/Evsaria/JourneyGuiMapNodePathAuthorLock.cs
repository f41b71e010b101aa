using UnityEngine;

//----------------------------------------------------------------------------------------------------------------------------------

namespace Evsaria
{
	// --------------------------------------------------------------------------------------------------------------------------------

	/*
	 * This is a simple component used in edit mode that always resets the transform of itself and all children.  This is used
	 * by the map tool to draw the paths quickly when editing JourneyGuiMapNodes, without requiring the developer to adjust
	 * the level button transform.  This script should be removed before testing or deploying.
	 */
	[ExecuteInEditMode]
	public class JourneyGuiMapNodePathAuthorLock : MonoBehaviour
	{
		//------------------------------------------------------------------------------------------------------------------------------------

		void Start()
		{
			// Play mode removes this component, so the transform reset below only runs while
			// editing.
			if( Application.isPlaying )
			{
				Destroy( this );
			}
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		void Update()
		{
			// Every edit-mode frame forces this object back to the local origin with identity
			// rotation and unit scale, so it cannot be moved by hand.
			this.transform.localPosition = Vector3.zero;
			this.transform.localRotation = Quaternion.identity;
			this.transform.localScale = Vector3.one;
		}
	}
}
