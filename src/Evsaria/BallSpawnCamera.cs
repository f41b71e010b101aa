/*
 * Keeps this camera matched to the game camera: clip planes are copied once at start, orthographic
 * size every frame.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	public class BallSpawnCamera : MonoBehaviour
	{
		public void Start()
		{
			camera.farClipPlane = Game.instance.gameCamera.camera.farClipPlane;
			camera.nearClipPlane = Game.instance.gameCamera.camera.nearClipPlane;
		}

		public void LateUpdate()
		{
			camera.orthographicSize = Game.instance.gameCamera.camera.orthographicSize; 
		}
	}
}
