/*
 * Stores a powerup style set in the inspector and exposes it read-only.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria {
	public class UniversalGuiPowerupIcon : MonoBehaviour {
		[SerializeField] private EvsariaHelpers.PowerupStyle m_Style;
		
		public EvsariaHelpers.PowerupStyle style { get { return m_Style; }}
	}
}
