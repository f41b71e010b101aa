using System;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// The shell around a pin (a child of the pin, named by the pin's m_PinShellSpec). A breakable
	/// shell takes one hit per layer, each scored through Pin.ShellHit, and after its last layer
	/// it goes away and Pin.ShellBroke lets the pin itself be hit. Unbreakable shells only bump.
	/// </summary>
	public class PinShellSpec : MonoBehaviour
	{
		//
		// Editor fields..
		//

		[SerializeField]
		private int		m_NumShellLayers = 1;

		/// <summary>
		/// Each layer's hit scores the pin's score times this.
		/// </summary>
		[SerializeField]
		private float	m_BasePinScoreMultipler = 0.5f;


		//
		// Members..
		//

		private Pin		m_Pin;
		private int		m_NumLayersLeft;

		public int numShellLayers			{ get { return m_NumShellLayers; } }
		public float basePinScoreMultipler	{ get { return m_BasePinScoreMultipler; } }


		//
		// Unity methods..
		//

		private void Start()
		{
			// Looked up once the shell sits in its place under the pin.
			for ( Transform t = transform; t != null && m_Pin == null; t = t.parent )
			{
				m_Pin = t.GetComponent<Pin>();
			}
			m_NumLayersLeft = m_NumShellLayers;
		}

		private void OnEnable()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}

		private void OnDisable()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}

		private void HandleGameResetEvent( EventArgs args_ )
		{
			// The pin turns its own collider off again on reset, so the shell comes back whole.
			m_NumLayersLeft = m_NumShellLayers;
			Helpers.EnableColliders2D( gameObject, true );
			Helpers.EnableRendering( gameObject, true );
		}

		private void OnCollisionEnter2D( Collision2D collision_ )
		{
			if ( collision_.collider.GetComponent<Ball>() != null )
			{
				Hit();
			}
		}


		//
		// Public methods..
		//

		/// <summary>
		/// Breaks every layer left at once, each scored as a hit (the vacuum).
		/// </summary>
		public void Demolish( Ball ball_ )
		{
			while ( m_NumLayersLeft > 0 && Pin.GetIsBreakableShell( m_Pin.shell ) )
			{
				Hit();
			}
		}

		/// <summary>
		/// A teleporting ball lands on this pin, so the shell gets out of its way unscored.
		/// </summary>
		public void SetAsTeleportDestination()
		{
			if ( m_NumLayersLeft > 0 )
			{
				m_NumLayersLeft = 0;
				Break();
			}
		}


		//
		// Private methods..
		//

		private void Hit()
		{
			if ( !Pin.GetIsBreakableShell( m_Pin.shell ) )
			{
				PresentationEffect.TriggerAll( gameObject, "Bump" );
				return;
			}

			if ( m_NumLayersLeft > 0 )
			{
				m_NumLayersLeft--;
				PresentationEffect.TriggerAll( gameObject, "Hit" );
				m_Pin.ShellHit();

				if ( m_NumLayersLeft == 0 )
				{
					Break();
				}
			}
		}

		private void Break()
		{
			Helpers.EnableColliders2D( gameObject, false );
			Helpers.EnableRendering( gameObject, false );
			m_Pin.ShellBroke();
		}
	}
}
