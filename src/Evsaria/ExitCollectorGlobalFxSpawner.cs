/*
 * When a game-ending collector bucket collects a ball, spawns the level skin's disco ball effect
 * at this object's position and rotation and parents it here; other buckets, or a missing skin or
 * prefab, spawn nothing.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria {
public class ExitCollectorGlobalFxSpawner : MonoBehaviour {
	
	void OnEnable()
	{
		CollectorBucket.CollectorBucketCollectedBallEvent += HandleCollectorBucketCollectedBallEvent;
	}
	void OnDisable()
	{
		CollectorBucket.CollectorBucketCollectedBallEvent -= HandleCollectorBucketCollectedBallEvent;
	}

	public void HandleCollectorBucketCollectedBallEvent( EventArgsBallCollectorBucket args_ )
	{
		if ( args_.collectorBucket.isGameEnder && LevelSkin.isInstanceValid && LevelSkin.instance.prefabDiscoBallFx != null ) {
			GameObject discoBallFx = Instantiate( LevelSkin.instance.prefabDiscoBallFx, transform.position, transform.rotation ) as GameObject;
			if ( discoBallFx != null ) {
                Helpers.Reparent(discoBallFx.transform, transform);
			}
		}
	}
}
}
