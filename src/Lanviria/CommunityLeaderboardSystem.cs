/*
 * Keeps the owner user's community leaderboards: per-node level and gate boards, bonus boards, and
 * a Journey board derived from the node boards. They are rebuilt when CommunityBaasShim raises
 * DataLoadedEvent for the same user and cleared when a Facebook unlink is announced. Each board's
 * refresh is forwarded as RefreshedCommunityLeaderboardEvent. TryGetLeaderboard routes lookups by
 * name prefix and fails until the first data load has completed. SetMyLeaderboardScore records the
 * owner's own score locally and creates a board when the lookup fails.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



namespace Lanviria
{
	public class CommunityLeaderboardSystem : MonoBehaviour
	{
		public delegate void CommunityLeaderboardSystemEventHandler<T> (T args_);
		
		public static event CommunityLeaderboardSystemEventHandler<EventArgs> ClearedAllCommunityLeaderboardsEvent;
		public static event CommunityLeaderboardSystemEventHandler<EventArgsCommunityLeaderboard> RefreshedCommunityLeaderboardEvent;

		private static readonly string	TAG = typeof( CommunityLeaderboardSystem ).Name;

		protected User 	m_OwnerUser;
		 

		/// <summary>
		/// Keyed by the node names sent in leaderboards_l_and_g; TryGetLeaderboard routes names
		/// starting with Level or Gate here.
		/// </summary>
		private 	Dictionary<string, CommunityLeaderboard> 	m_CommunityLeaderboardsLevelAndGate = new Dictionary<string, CommunityLeaderboard>();
		private 	Dictionary<string, CommunityLeaderboard> 	m_CommunityLeaderboardsBonus = new Dictionary<string, CommunityLeaderboard>();
		/// <summary>
		/// Rebuilt from the node boards on every data load rather than read from the server.
		/// </summary>
		private 	CommunityLeaderboard 						m_CommunityLeaderboardJourney;

		private bool 	m_IsReady = false;



		//
		// Properties
		//
		
		public bool isReady {
			get { return m_IsReady; }
		}

		//
		// Protected methods
		//
		
		protected void SafeSendEvent<T>(CommunityLeaderboardSystemEventHandler<T> event_, T args_)
		{
			if( event_ != null ) {
				event_( args_ );
			}
		}

		//
		// Public Methods
		//
		
		public static CommunityLeaderboardSystem Create(User ownerUser_) {
			CommunityLeaderboardSystem communityLeaderboardSystem = ownerUser_.gameObject.AddComponent<CommunityLeaderboardSystem>();
			communityLeaderboardSystem.m_OwnerUser				= ownerUser_;

			return communityLeaderboardSystem;
		}

		
		//
		// SuperClass overrides
		//
		
		private void OnEnable() {
			CommunityBaasShim.DataLoadedEvent	+= HandleCommunityDataLoadedEvent;
			User.UnlinkedWithFacebookEvent		+= HandleClearAllLeaderboardsEvent;
		}
		
		private void OnDisable() {
			CommunityBaasShim.DataLoadedEvent	-= HandleCommunityDataLoadedEvent;
			User.UnlinkedWithFacebookEvent		-= HandleClearAllLeaderboardsEvent;
		}
		
		
		//
		// Private methods
		//
		
		private void HandleCommunityDataLoadedEvent(EventArgsUserDict args_) {
			if( args_.user == m_OwnerUser ) {
				object data = null;

				// A missing key leaves the existing boards in place. A value that is not a
				// dictionary logs a warning and also leaves them in place.
				if( args_.dict != null && args_.dict.TryGetValue( "leaderboards_l_and_g", out data ) ) {
					Dictionary<string, object> levelAndGateDict = data as Dictionary<string, object>;

					if( levelAndGateDict != null ) {
						Helpers.Log( TAG + ": HandleCommunityDataLoadedEvent - is about replace all community leaderboards with server's versions" );
						NodeLeaderboardsFromDictionary( levelAndGateDict, m_CommunityLeaderboardsLevelAndGate );

					} else {
						Helpers.LogWarning( TAG + ": HandleCommunityDataLoadedEvent - received bad leaderboard data!" );
					}
				}

				// Runs even when leaderboards_l_and_g was absent, so the Journey board is rebuilt
				// from whatever node boards are currently held.
				ConstructJourneyLeaderboard();

				if( args_.dict != null && args_.dict.TryGetValue( "leaderboards_b", out data ) ) {
					Dictionary<string, object> bonusDict = data as Dictionary<string, object>;

					if( bonusDict != null ) {
						Helpers.Log( TAG + ": HandleCommunityDataLoadedEvent - is about replace all community leaderboards with server's versions" );
						NodeLeaderboardsFromDictionary( bonusDict, m_CommunityLeaderboardsBonus );

					} else {
						Helpers.LogWarning( TAG + ": HandleCommunityDataLoadedEvent - received bad leaderboard data!" );
					}
				}

				// Becomes true after any load for this user, whatever keys the response carried.
				m_IsReady = true;
			}
		}
		
		/// <summary>
		/// Takes no user argument, so it clears on any unlink event. The Journey board is set to
		/// null, so TryGetLeaderboard then reports it missing.
		/// </summary>
		private void HandleClearAllLeaderboardsEvent(EventArgs args_) {
			m_CommunityLeaderboardsLevelAndGate.Clear();
			m_CommunityLeaderboardsBonus.Clear();
			m_CommunityLeaderboardJourney = null;

			SafeSendEvent( ClearedAllCommunityLeaderboardsEvent, EventArgs.Empty );
		}

		private void NodeLeaderboardsFromDictionary(Dictionary<string, object> leaderboardsDict_, Dictionary<string, CommunityLeaderboard> dictToFill_) {
			if( leaderboardsDict_ == null ) {
				return;
			}

			// The target is emptied first, so boards missing from the new data are dropped and
			// each key gets a fresh board.
			dictToFill_.Clear();

			CommunityLeaderboard 	tempNodeLeaderboard = null;
			
			foreach( KeyValuePair<string, object> entry in leaderboardsDict_ ) {

				if( !dictToFill_.TryGetValue( entry.Key, out tempNodeLeaderboard ) ) {
					tempNodeLeaderboard = CommunityLeaderboard.Create( entry.Key, this );
					dictToFill_.Add( entry.Key, tempNodeLeaderboard );
				}

				if( entry.Value != null ) {
					// A value that is not a dictionary becomes null. ReplaceData then leaves the
					// fresh board with no entries and sends no refresh event.
					tempNodeLeaderboard.ReplaceData( entry.Value as Dictionary<string, object> );
				}
			}
		}
		
		/// <summary>
		/// Scores each user by the highest node index among the level and gate boards they appear
		/// on, whatever their score there. For a user on boards whose names map to indices 3 and 7,
		/// the Journey entry is 7. ReplaceData then sorts the board and announces it.
		/// </summary>
		private void ConstructJourneyLeaderboard() {

			m_CommunityLeaderboardJourney = CommunityLeaderboard.Create( "Journey", this );

			int 						myExistingNodeIndex	= -1;
			List<LeaderboardEntry>		entries;


			// Dictionary to hold the highest node index per user.  Key = user id.  Value = node index.
			Dictionary< string, int >	highestLevelByUser = new Dictionary<string, int>();

			// run through all the individual node leaderboards
			foreach( KeyValuePair<string, CommunityLeaderboard> entry in m_CommunityLeaderboardsLevelAndGate ) {

				int nodeIndex	= Evsaria.EvsariaHelpers.JourneyNodeIndexFromNodeName( entry.Key );
				entries		= entry.Value.leaderboardEntries;

				// run throuhd the entries on this node to check for existing or higher numbers in dictionary
				for( int index = 0 ; entries != null && index < entries.Count ; index++ ) {

					if(	highestLevelByUser.TryGetValue( entries[ index ].baasId, out myExistingNodeIndex ) ) {
							
						// this means that on this node, this user exists in our main journey leaderboard.  Check to see if we have to put this user in a higher spot
						if( nodeIndex > myExistingNodeIndex ) {
							highestLevelByUser[ entries[ index ].baasId ] = nodeIndex;
						}
					}
					// user doesn't exist yet.  Put it in our dictionary
					else {
						highestLevelByUser[ entries[ index ].baasId ] = nodeIndex;
					}
				}
			}

			Dictionary<string, object> dict = new Dictionary<string, object>( highestLevelByUser.Count );

			foreach( KeyValuePair<string, int> kvp in highestLevelByUser ) {
				dict[ kvp.Key ] = kvp.Value;
			}
			
			m_CommunityLeaderboardJourney.ReplaceData( dict );
		}

		//
		// Public methods
		//
		
		public void CommunityLeaderboardRefreshed(CommunityLeaderboard clb_) {
			// Called by each board after it sorts, so the event carries the board that changed.
			SafeSendEvent( RefreshedCommunityLeaderboardEvent, new EventArgsCommunityLeaderboard( clb_ ) );
		}
		
		public bool TryGetLeaderboard( string leaderboardName_, out CommunityLeaderboard clb_ ) {

			clb_ = null;

			// Before the first load every lookup fails, which is what leads SetMyLeaderboardScore
			// to create a fresh board.
			if( !m_IsReady ) {
				return false;
			}

			if( leaderboardName_.StartsWith( "Level" ) || leaderboardName_.StartsWith( "Gate" ) ) {
				if( m_CommunityLeaderboardsLevelAndGate.TryGetValue( leaderboardName_, out clb_ ) ) {
					return true;
				}
			}
	
			else if( leaderboardName_.StartsWith( "Bonus" ) ) {
				if( m_CommunityLeaderboardsBonus.TryGetValue( leaderboardName_, out clb_ ) ) {
					return true;
				}
			}

			else if( leaderboardName_ == "Journey" ) {
				if( m_CommunityLeaderboardJourney != null ) {
					clb_ = m_CommunityLeaderboardJourney;
					return true;
				}
			}

			else {
				Debug.LogError( TAG + ": TryGetLeaderboard was asked to get a leaderboard that doesn't start with a valid prefix " + leaderboardName_ );
			}
			
			return false;
		}

		public void SetMyLeaderboardScore( string leaderboardName_, int score_ ) {
			if( !m_OwnerUser.isBaasLinkedWithFacebook || !m_OwnerUser.isFullyLoggedIn ) {
				return;
			}

			CommunityLeaderboard lb;
			// A new board is only created when the lookup fails.
			if( !TryGetLeaderboard( leaderboardName_, out lb) ) {
				if (leaderboardName_.StartsWith("Level") || leaderboardName_.StartsWith("Gate")) {
					lb = CommunityLeaderboard.Create( leaderboardName_, this );
					// Before the data is ready the lookup fails though a board of this name may be in the
					// map; it is replaced, as the data replaces it when it loads.
					m_CommunityLeaderboardsLevelAndGate[ leaderboardName_ ] = lb;
				} else if (leaderboardName_.StartsWith("Bonus")) {
					lb = CommunityLeaderboard.Create( leaderboardName_, this );
					m_CommunityLeaderboardsBonus[ leaderboardName_ ] = lb;
				} else if (leaderboardName_ == "Journey") {
					lb = CommunityLeaderboard.Create( leaderboardName_, this );
					m_CommunityLeaderboardJourney = lb;
				}
			}
			
			// For a name without a valid prefix, lb stays null because TryGetLeaderboard cleared
			// it, and the score is dropped.
			if( lb != null ) {
				lb.AddOrUpdateEntry( m_OwnerUser, score_ );
			}
		}
	}
}
