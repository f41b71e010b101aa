/*
 * Captures bodies that enter its trigger moving roughly along the pad's up direction, glides them
 * kinematically to a point above the pad, then launches them along up at m_BoostSpeed.
 * OnTriggerEnter2D queues an IntruderEntry with a travel time. FixedUpdate moves each entry by its
 * elapsed fraction, and on arrival it restores physics, sets the velocity and drops the entry.
 */
using UnityEngine;
using System.Collections.Generic;
using Lanviria;

namespace Evsaria
{
	// Sucks the ball on top of it, and then shoots it out along the up vector of this guy at high speed.

	public class BoostPad : Toy
	{
		#region IntruderEntry
		private class IntruderEntry
		{
			public Rigidbody2D rigidBody;
			public float timer;
			public float duration;
			public Vector3 startPosition;
			
			public IntruderEntry( Rigidbody2D rigiBody_, float duration_, Vector3 startPosition_ ) 
			{
				rigidBody = rigiBody_;
				timer = duration_;
				duration = duration_;
				startPosition = startPosition_;
			}
		}
		#endregion
		
		[SerializeField]
		private string m_SfxBoost;
		[SerializeField]
		private float m_BoostSpeed = 48;
		[SerializeField]
		private float m_DotTolerance = 0.6f;
		
		private float m_DestDist;

		private List< IntruderEntry > m_Intruders = new List< IntruderEntry >();

		#region Functionality
		protected override void Start()
		{
			base.Start();
			BoxCollider2D triggerCollider = GetComponent< BoxCollider2D >();
			// Destination distance along up is half the trigger height plus twice the absolute
			// centre offset times the y scale; e.g. size.y 2, center.y 0.5 and scale.y 1 give 1 +
			// 1 = 2.
			m_DestDist = ( triggerCollider.size.y * 0.5f ) + (Mathf.Abs( triggerCollider.center.y * 2 ) * transform.localScale.y);
		}

		private void FixedUpdate()
		{
			float pct;
			// Iterates backwards so that RemoveAt does not skip the following entry.
			for( int i = m_Intruders.Count - 1; i >= 0; i -- ) {
				m_Intruders[ i ].timer -= Time.deltaTime;
				pct = 1.0f - Mathf.Clamp01( m_Intruders[ i ].timer / m_Intruders[ i ].duration );
				m_Intruders[ i ].rigidBody.transform.position = Vector2.Lerp(
					m_Intruders[ i ].startPosition,
					transform.position + ( transform.up * m_DestDist ),
					pct 
				);
				
				// Made it there
				if( m_Intruders[ i ].timer <= 0 ) {
					m_Intruders[ i ].rigidBody.isKinematic = false;
					Vector2 velocity = transform.up * m_BoostSpeed;
					m_Intruders[ i ].rigidBody.velocity = velocity;
					m_Intruders.RemoveAt( i );
				}
			}
		}
		
		private void OnTriggerEnter2D( Collider2D other_ )
		{
			if( other_.rigidbody2D != null ) {
				float dot = Vector2.Dot( transform.up, other_.rigidbody2D.velocity.normalized );
				// Only bodies whose velocity direction has a dot product above the tolerance with
				// up are captured; 0.6 allows about 53 degrees either side.
				if( dot > m_DotTolerance ) {
					other_.rigidbody2D.isKinematic = true;
					Vector3 destPos = transform.position + ( transform.up * m_DestDist );
					Vector2 diff = destPos - other_.transform.position;
					float dist = diff.magnitude;
					// Glide time equals the time to cover the distance at launch speed.
					float duration = dist / m_BoostSpeed;
					m_Intruders.Add( new IntruderEntry( other_.rigidbody2D, duration, other_.transform.position ) );
					new PoolableReference< AudioObject >( AudioController.Play( m_SfxBoost ) );
				}
			}
		}
		#endregion
	}
}
