using UnityEngine;

using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// An area that blows or sucks in a direction.
	/// </summary>
	public class WindArea : Toy
	{
		//
		// Editor fields..
		//

		[SerializeField]
		private float					m_WindForce		= 200.0f;


		//
		// Unity methods..
		//

		private void OnTriggerStay2D( Collider2D other_ )
		{
			// Force points along the object's up axis, so rotating the area aims it and a negative
			// force sucks instead of blows.
			Vector3 _unitWindForce = transform.up * m_WindForce;
			Vector2 _unitWindForce2 = new Vector2( _unitWindForce.x, _unitWindForce.y );
			// Runs every physics step for each collider inside; a collider with no Rigidbody2D is
			// not handled here.
			other_.rigidbody2D.AddForce( _unitWindForce2 );
		}
	}
}
