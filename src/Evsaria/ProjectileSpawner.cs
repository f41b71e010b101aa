/*
 * Keeps up to m_DesiredNumToSpawn projectiles alive at the spawner's position. One is spawned when
 * the board is shown, and each time one of its own projectiles reports dying, a replacement of the
 * reported style is spawned. A game reset forgets all tracked projectiles, which remove themselves
 * on the same event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace Evsaria {
	public class ProjectileSpawner : MonoBehaviour {
		
		//--------------------------------------------------------------------------------
		// Unity serialized variables
		[SerializeField]
		private GameObject m_PrefabEmp;

		/// <summary>
		/// Upper limit on projectiles alive at once; Spawn refuses when the count reaches it.
		/// </summary>
		[SerializeField]
		private int m_DesiredNumToSpawn = 1;

		//--------------------------------------------------------------------------------
		// counters & timers
		private int m_NumSpawned;
		private List<GameObject> m_SpawnedGobs = new List<GameObject>();

		//--------------------------------------------------------------------------------
		// functions
		void OnEnable() {
			Game.ShowingBoardEvent += HandleShowingBoardEvent;
			Game.ResetEvent += HandleGameResetEvent;
			Projectile.DiedEvent += HandleProjectileDiedEvent;
		}


		//--------------------------------------------------------------------------------
		void OnDisable() {
			Game.ShowingBoardEvent -= HandleShowingBoardEvent;
			Game.ResetEvent -= HandleGameResetEvent;
			Projectile.DiedEvent -= HandleProjectileDiedEvent;
		}


		//--------------------------------------------------------------------------------
		private void HandleShowingBoardEvent(EventArgs args_) { 
			Spawn(Projectile.Style.Emp);
		}


		//--------------------------------------------------------------------------------
		private void HandleGameResetEvent(EventArgs args_) {
			// Only the bookkeeping is cleared here, since projectiles return themselves to the
			// pool in their own reset handler.
			m_NumSpawned = 0;
			m_SpawnedGobs.Clear();
		}


		//--------------------------------------------------------------------------------
		private void HandleProjectileDiedEvent(Lanviria.EventArgsGobInt args_) {
			// Only a projectile of this spawner frees one of its slots, then refills it at once with
			// the style the dead projectile reported.
			if (!m_SpawnedGobs.Remove(args_.gob)) { return; }
			m_NumSpawned--;
			Spawn((Projectile.Style)args_.i);
		}


		//--------------------------------------------------------------------------------
		public bool Spawn(Projectile.Style style_) {
			// E.g. with the default limit of 1, a second board-shown event while one projectile is
			// alive spawns nothing.
			if (m_NumSpawned >= m_DesiredNumToSpawn) { return false; }

			GameObject prefab = null;

			switch (style_) {
				// Only Emp has a prefab; None or an unassigned prefab makes Spawn return false
				// without counting.
				case Projectile.Style.Emp: prefab = m_PrefabEmp; break;
			}

			if (prefab != null) {
				Projectile projectile = Projectile.Create(prefab, transform.position);
				projectile.Trigger();
				m_SpawnedGobs.Add(projectile.gameObject);
				m_NumSpawned++;
				return true;
			}

			return false;
		}
	}
}
