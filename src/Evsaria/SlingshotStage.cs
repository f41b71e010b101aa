/*
 * Holds one stage's anchor and chain colliders and turns that stage's object on or off. When a
 * stage is enabled, it can copy the local position and rotation of a previous stage's chain
 * colliders, so the chain keeps its pose across stages.
 */
using UnityEngine;

namespace Evsaria {
	public class SlingshotStage : MonoBehaviour {
		[SerializeField]
		private Collider2D m_LeftAnchorCollider;
		[SerializeField]
		private Collider2D m_RightAnchorCollider;
		[SerializeField]
		//Collider order: [0]->"mid left", [1]->"center", [2]->"mid right"
		private BoxCollider2D[] m_ChainColliders = new BoxCollider2D[3];

		public SlingshotStage() {
		}

		public BoxCollider2D[] chainColliders {
			get {return m_ChainColliders;}
		}
		public Collider2D leftAnchorCollider {
			get {return m_LeftAnchorCollider;}
		}
		public Collider2D rightAnchorCollider {
			get {return m_RightAnchorCollider;}
		}

		public void EnableStage(BoxCollider2D[] mimicColliders_) {
			gameObject.SetActive(true);

			// A null or empty array skips the copy; otherwise it must be no longer than
			// m_ChainColliders, since each index i is read from both arrays.
			if (mimicColliders_ != null && mimicColliders_.Length > 0) {
				for (int i = 0; i < mimicColliders_.Length; i++) {
					m_ChainColliders[i].transform.localPosition = mimicColliders_[i].transform.localPosition;
					m_ChainColliders[i].transform.localRotation = mimicColliders_[i].transform.localRotation;
				}
			}
		}

		public void DisableStage() {
			gameObject.SetActive(false);
		}
	}
}
