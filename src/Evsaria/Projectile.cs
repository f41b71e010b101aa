/*
 * Pooled physics projectile that is placed kinematic, released to fall when triggered, and sent
 * back to the object pool once it drops below a fixed height or the game resets. Only the height
 * exit raises the static DiedEvent, carrying the game object and its style as an int so listeners
 * can replace it; a reset removes it silently.
 */
using UnityEngine;
using System;

namespace Evsaria {
	public class Projectile : MonoBehaviour {
		//--------------------------------------------------------------------------------
		// public enums
		public enum Style {
			None,
			Emp
		}


		//--------------------------------------------------------------------------------
		// public delegate
		public delegate void ProjectileHandler<T>(T args_);

	
		//--------------------------------------------------------------------------------
		// Unity handles
		[SerializeField]
		private Style m_Style;

		//--------------------------------------------------------------------------------

		public static event ProjectileHandler<Lanviria.EventArgsGobInt> DiedEvent;
		
		//--------------------------------------------------------------------------------
		protected void SafeSendEvent<T>(ProjectileHandler<T> event_, T args_) { 
			if (event_ != null) {
				event_(args_);
			}
		}


		//--------------------------------------------------------------------------------
		public static Projectile Create(GameObject prefab_, Vector2 position_) {
			Projectile projectile = null;

			GameObject projectileGob = ObjectPoolController.Instantiate(prefab_);
			if (projectileGob != null) { 
				projectile = projectileGob.GetComponent<Projectile>();
				// Kept kinematic so it stays at the spawn point until Trigger hands it to the
				// physics engine.
				projectile.rigidbody2D.isKinematic = true;
				projectile.transform.position = position_;
			}

			return projectile;
		}


		//--------------------------------------------------------------------------------
		private void OnEnable() { 
			// Pairing this with the removal in OnDisable means each enabled instance listens once
			// for a reset and a disabled one not at all.
			Game.ResetEvent += HandleGameResetEvent;
		}


		//--------------------------------------------------------------------------------
		private void OnDisable() { 
			Game.ResetEvent -= HandleGameResetEvent;
		}



		//--------------------------------------------------------------------------------
		private void HandleGameResetEvent(EventArgs args_) {
			ObjectPoolController.Destroy(gameObject);
		}


		//--------------------------------------------------------------------------------
		// Update is called once per frame
		private void Update() {
			if (transform.position.y < -10f) {
				SelfDestruct();
			}
		}

		
		//--------------------------------------------------------------------------------
		private void SelfDestruct() {
			// The event is raised before the object returns to the pool, so handlers still see it
			// as it was.
			SafeSendEvent(DiedEvent, new Lanviria.EventArgsGobInt(gameObject, (int)m_Style));
			ObjectPoolController.Destroy(gameObject);
		}

		//--------------------------------------------------------------------------------
		public void Trigger() { 
			rigidbody2D.isKinematic = false;
		}
	}
}
