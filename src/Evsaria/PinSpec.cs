using UnityEngine;

namespace Evsaria
{
	/// <summary>
	/// The data of one pin style and shape, loaded by Pin.RefreshSpec from
	/// Prefabs/PinSpecs/&lt;name&gt; and placed under the pin; its renderers are the pin's graphic.
	/// </summary>
	public class PinSpec : MonoBehaviour
	{
		//
		// Editor fields..
		//

		[SerializeField]
		private int					m_Score;

		/// <summary>
		/// Bomb pins collect every pin within this radius.
		/// </summary>
		[SerializeField]
		private float				m_BombRadius;

		/// <summary>
		/// Editor-only marker, destroyed when the pin starts.
		/// </summary>
		[SerializeField]
		private GameObject			m_DebugMarkerGob;

		/// <summary>
		/// When set, the pin is solid and bounces with this material instead of being a trigger.
		/// </summary>
		[SerializeField]
		private PhysicsMaterial2D	m_PhysicsMaterialOverride;


		//
		// Members..
		//

		public int score							{ get { return m_Score; } }
		public float bombRadius						{ get { return m_BombRadius; } }
		public GameObject debugMarkerGob			{ get { return m_DebugMarkerGob; } }
		public PhysicsMaterial2D physicsMaterialOverride	{ get { return m_PhysicsMaterialOverride; } }
	}
}
