/*
 * Base component that swaps a set of scene objects between a goal-met and a goal-not-met look.
 * Subclasses subscribe to gameplay events and call Toggle, which flips m_Met, activates one list
 * and deactivates the other, and spawns the met prefabs as children or destroys them again. Start,
 * and every Game.ResetEvent while enabled, force the not-met look. Toggle, EnableList and
 * GameReset do nothing while the component is disabled.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Evsaria
{
	public class GoalListener : MonoBehaviour
	{
		/// <summary>
		/// Changed only by Toggle and GameReset.
		/// </summary>
		protected bool m_Met = false;
		[SerializeField]
		protected List<GameObject> m_MetGobList = new List<GameObject>();
		[SerializeField]
		protected List<Object> m_MetSpawnPrefabList = new List<Object>();
		/// <summary>
		/// Instances spawned on the last switch to met, owned here and destroyed on the switch
		/// back.
		/// </summary>
		protected List<GameObject> m_MetSpawnedGobList = new List<GameObject>();
		[SerializeField]
		protected List<GameObject> m_NotMetGobList = new List<GameObject>();

		protected virtual void OnEnable()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}

		protected virtual void OnDisable()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}

		/// <summary>
		/// Subscribed only between OnEnable and OnDisable.
		/// </summary>
		protected virtual void HandleGameResetEvent(System.EventArgs args_)
		{
			if ( enabled )
			{ GameReset(); }
		}

		protected virtual void Start()
		{
			if ( enabled )
			{ GameReset(); }
		}

		protected void Toggle()
		{
			if ( enabled )
			{
				m_Met = !m_Met;

				if (m_Met)
				{
					EnableList(m_MetGobList, true);
					EnableList(m_NotMetGobList, false);

					// Instantiate the one off gobs to spawn
					for ( int i = 0; i < m_MetSpawnPrefabList.Count; ++i )
					{
						GameObject spawnedGob = Instantiate(m_MetSpawnPrefabList[i], transform.position, transform.rotation) as GameObject;
						// Parenting keeps each spawn under this object in the hierarchy and moves
						// it along with this object.
						spawnedGob.transform.parent = transform;
						m_MetSpawnedGobList.Add(spawnedGob);
					}
				}
				else
				{
					EnableList(m_MetGobList, false);
					EnableList(m_NotMetGobList, true);

					// Destroy the spawned one off gobs
					for ( int i = m_MetSpawnedGobList.Count - 1; i >= 0; --i )
					{ Destroy(m_MetSpawnedGobList[i].gameObject); }
					m_MetSpawnedGobList.Clear();

				}
			}
		}

		protected void EnableList(List<GameObject> list_, bool enable_)
		{
			if ( enabled )
			{
				for ( int i = 0; i < list_.Count; ++i )
				{
					// Null entries, such as deleted or unassigned references, are skipped with a
					// warning instead of throwing.
					if ( list_[i] != null )
					{ list_[i].SetActive(enable_); }
					else
					{ Lanviria.Helpers.LogWarning("ToggleSwitch has some broken entries in its lists.  Need to manually clean those up!"); }
				}
			}
		}

		/// <summary>
		/// Setting m_Met to true first makes Toggle land on false, running the not-met branch: met
		/// objects hidden, not-met objects shown and spawned instances destroyed.
		/// </summary>
		protected virtual void GameReset()
		{
			if ( enabled )
			{
				// reset everything to not met and then toggle it
				m_Met = true;
				Toggle();
			}
		}

	}
}
