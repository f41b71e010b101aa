/*
 * Empty component with no fields or behavior of its own.
 */
using UnityEngine;

namespace Evsaria {
	public class HudGuiSettings : MonoBehaviour {
	}
}
