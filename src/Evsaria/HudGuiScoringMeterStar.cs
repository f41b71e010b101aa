/*
 * Holds one meter star's off and on sprites, which the scoring HUD toggles.
 */
using UnityEngine;

namespace Evsaria {
	public class HudGuiScoringMeterStar : MonoBehaviour {
		#region public members
		public UISprite starOffSprite;
		public UISprite starOnSprite;
		#endregion
	}
}
