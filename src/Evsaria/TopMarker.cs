/*
 * On Awake, sets the main camera's GameCamera vertical pan limit to this object's height.
 */
using UnityEngine;

namespace Evsaria
{
	public class TopMarker : MonoBehaviour
	{
		private void Awake()
		{
			Camera.main.GetComponent<GameCamera>().verticalPanMax = transform.position.y;
		}
	}
}
