/*
 * Switches two lists of game objects as a pair: when the switch is on, the on list is active and
 * the off list inactive, and the reverse when it is off. Start records the initial state, and each
 * game reset restores it.
 */
using UnityEngine;
using System.Collections.Generic;
using Lanviria;

namespace Evsaria
{
	public class ToggleSwitch : MonoBehaviour
	{
		[SerializeField]
		private bool m_On = true;

		private bool m_InitallyOn;

		[SerializeField]
		private List<GameObject> m_OnList = new List<GameObject>();

		[SerializeField]
		private List<GameObject> m_OffList = new List<GameObject>();

		#region Functionality
		void OnEnable()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}
		
		void OnDisable()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}
		
		void HandleGameResetEvent( System.EventArgs args_ )
		{
			GameReset();
		}

		void Start()
		{
			m_InitallyOn = m_On;
			GameReset();
		}

		public void Toggle()
		{
			m_On = !m_On;
			
			if( m_On ) {
				EnableList( m_OnList, true );
				EnableList( m_OffList, false );
			}
			else {
				EnableList( m_OnList, false );
				EnableList( m_OffList, true );
			}
		}

		private void EnableList( List<GameObject> list_, bool enable_ )
		{
			for( int i = 0; i < list_.Count; i ++ ) {
				if( list_[i] != null ) {
					list_[i].SetActive( enable_ );
				}
				else {
					Helpers.LogWarning( "ToggleSwitch has some broken entries in its lists.  Need to manually clean those up!" );
				}
			}
		}
		
		private void GameReset()
		{
			// Sets the opposite state so that the Toggle call lands on the initial state and
			// reapplies both lists.
			m_On = !m_InitallyOn;
			Toggle();
		}
		#endregion
	}
}
