using System.Collections.Generic;
using UnityEngine;

namespace Evsaria
{
	/// <summary>
	/// A group of pin spots placed in the level: its child pins. A spot is empty until the level's
	/// distribution gives it a style through Pin.ChangeStyle. The spot pins are in the scene, so
	/// they register with the game at their own Start, before the level distributes pins and
	/// computes its star thresholds.
	/// </summary>
	public class PinContainer : MonoBehaviour
	{
		//
		// Editor fields..
		//

		/// <summary>
		/// Styles this container should hold at least one of; EvenlyDistributeSpecialPins serves
		/// such containers first.
		/// </summary>
		[SerializeField]
		private List<Pin.Style>	m_HintRequiresStyles = new List<Pin.Style>();


		//
		// Members..
		//

		private List<Pin>		m_EmptySpots = new List<Pin>();
		private List<Pin>		m_FilledSpots = new List<Pin>();


		//
		// Unity methods..
		//

		private void Start()
		{
			m_EmptySpots.AddRange( GetComponentsInChildren<Pin>( true ) );
			Game.instance.RegisterPinContainer( this );
		}


		//
		// Public methods..
		//

		public int GetCountOfStyle( Pin.Style style_ )
		{
			return m_FilledSpots.FindAll( x => x.style == style_ ).Count;
		}

		public bool HasHintRequiresStyle( Pin.Style style_ )
		{
			return m_HintRequiresStyles.Contains( style_ );
		}

		/// <summary>
		/// Every empty spot takes any style.
		/// </summary>
		public int GetNumEmptySpotsForStyle( Pin.Style style_ )
		{
			return m_EmptySpots.Count;
		}

		/// <summary>
		/// Gives a random empty spot the style and returns its pin, or null when none is empty.
		/// </summary>
		public Pin FillRandomEmptySpotWithNewPin( Pin.Style style_ )
		{
			if ( m_EmptySpots.Count == 0 )
			{
				return null;
			}

			int index = Random.Range( 0, m_EmptySpots.Count );
			Pin pin = m_EmptySpots[index];
			m_EmptySpots.RemoveAt( index );
			Game.instance.UnregisterToy( pin );
			pin.ChangeStyle( style_ );
			Game.instance.RegisterToy( pin );
			m_FilledSpots.Add( pin );

			return pin;
		}

		public void FillAllEmptySpotsWithNewPins( Pin.Style style_ )
		{
			while ( FillRandomEmptySpotWithNewPin( style_ ) != null )
			{
			}
		}
	}
}
