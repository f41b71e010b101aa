/*
 * Holds one named leaderboard as a list of user-id and score entries sorted with
 * LeaderboardEntry.Compare, and reports changes to its owning CommunityLeaderboardSystem. Entries
 * are either replaced wholesale from server dictionaries through ReplaceData or updated one user
 * at a time through AddOrUpdateEntry. TryGetTopAndAdjecentEntries turns the sorted list into
 * ranked rows for display.
 */
using System;
using System.Collections.Generic;



namespace Lanviria
{
	public class CommunityLeaderboard
	{
		private List<LeaderboardEntry> 		m_Entries;
		private string 						m_LeaderboardName;
		private CommunityLeaderboardSystem 	m_OwnerCommunityLeaderboardSystem;
		

		public List<LeaderboardEntry> leaderboardEntries { get { return m_Entries; } }
		public string leaderboardName { get { return m_LeaderboardName; } }



		public static CommunityLeaderboard Create(string name_, CommunityLeaderboardSystem ownerCommunityLeaderboardSystem_) {
			return new CommunityLeaderboard() { m_LeaderboardName = name_, m_OwnerCommunityLeaderboardSystem = ownerCommunityLeaderboardSystem_ };
		}
		
		/// <summary>
		/// An existing entry only moves up: a score lower than the stored one is ignored. For the
		/// very first entry, the list is created and the method returns without sorting or
		/// notifying the owner.
		/// </summary>
		public void AddOrUpdateEntry(User user_, int newScore_) {

			if( m_Entries == null ) {
				m_Entries = new List<LeaderboardEntry>( 1 );
				m_Entries.Add( LeaderboardEntry.Create( user_.baasId, newScore_ ) );
			} else {

				LeaderboardEntry entry = m_Entries.Find( (LeaderboardEntry u) => { return u.baasId == user_.baasId; } );

				if( entry == null ) {
					m_Entries.Add( LeaderboardEntry.Create( user_.baasId, newScore_) );
				} else {
					if( entry.score < newScore_ ) {
						entry.score = newScore_;
					}
				}

				SortEntries();

				m_OwnerCommunityLeaderboardSystem.CommunityLeaderboardRefreshed( this );
			}
		}

		public void ReplaceData(Dictionary<string, object> dict_) {
			FromDictionary( dict_ );
		}
		
		/// <summary>
		/// Keys are user ids and values are scores converted with Convert.ToInt32; null values are
		/// skipped. A null dictionary leaves the current entries untouched and sends no
		/// notification.
		/// </summary>
		private void FromDictionary(Dictionary<string, object> dict_) {
			
			if( dict_ == null ) {
				return;
			}
			
			m_Entries = new List<LeaderboardEntry>( dict_.Count );

			int score;
			
			foreach( KeyValuePair<string, object> item in dict_ ) {
				if(	item.Value != null ) {
					score = Convert.ToInt32( item.Value );
					m_Entries.Add( LeaderboardEntry.Create( item.Key, score ) );
				}
			}
			
			SortEntries();
			
			m_OwnerCommunityLeaderboardSystem.CommunityLeaderboardRefreshed( this );
		}

		private void SortEntries() {
			m_Entries.Sort(LeaderboardEntry.Compare);
		}
		
		public struct RankEntryPair {
			public int				rank;
			public LeaderboardEntry	entry;
		}

		/// <summary>
		/// Returns up to the top 8 ranks, or, for a user far down, the top 3 ranks plus the five
		/// around the user, which at the bottom of the board end at the user. With 20 entries and
		/// the user at index 12, that gives ranks 1 to 3 plus indices 10 to 14; at index 19, ranks
		/// 1 to 3 plus indices 15 to 19 (ranks 16 to 20).
		/// </summary>
		public bool TryGetTopAndAdjecentEntries(User pivotUser_, out List<RankEntryPair> orderedList_) {

			int			maxFixedEntries	= 3;
			int			rivalOffset		= 2;
			int			fromRivalOffset	= (rivalOffset * 2) + 1;
			int			endIndex		= maxFixedEntries + fromRivalOffset;

			if( m_Entries != null && m_Entries.Count > 0 ) {
				orderedList_ = new List<RankEntryPair>( endIndex );
			} else {
				orderedList_ = null;
				return false;
			}

			// If the user is not on the board, the index is -1. That takes the near-top branch,
			// which returns only the top eight rows.
			int rivalIndex	= m_Entries.FindIndex( (LeaderboardEntry u) => { return u.baasId == pivotUser_.baasId; } );

			int 	iterateStartIndex	= 0;
			int 	iterateEndIndex;
			int 	fromRivalStartIndex	= -1;
			int 	fromRivalEndIndex	= -1;
			
			// Rival is near the top
			if( rivalIndex <= maxFixedEntries + rivalOffset )  {
				
				iterateEndIndex = endIndex - 1;
				if( iterateEndIndex >= m_Entries.Count ) {
					iterateEndIndex = m_Entries.Count - 1;
				}
			}
			// Rival is down below, separated by "...X..."
			else {

				iterateEndIndex = maxFixedEntries-1;
				if( iterateEndIndex >= m_Entries.Count ) {
					iterateEndIndex = m_Entries.Count - 1;
				}

				fromRivalEndIndex =  rivalIndex + rivalOffset;
				if( fromRivalEndIndex >= m_Entries.Count ) {
					fromRivalEndIndex = m_Entries.Count - 1;
				}

				fromRivalStartIndex = fromRivalEndIndex - fromRivalOffset + 1;
				// Keeps the window from repeating top rows on a short board. With 7 entries and
				// the user at index 6, the window starts at 2 and is moved to 3, giving indices 3
				// to 6.
				if( fromRivalStartIndex <= iterateEndIndex ) {
					fromRivalStartIndex = iterateEndIndex + 1;
				}
			}

			for( int index = iterateStartIndex ; index <= iterateEndIndex ; index++ ) {
				// Ranks are 1-based list positions, so entries with equal scores still get
				// distinct ranks.
				orderedList_.Add( new RankEntryPair() { rank = index + 1, entry = m_Entries[ index ] } );
			}

			if( fromRivalStartIndex > -1 && fromRivalEndIndex > -1 ) {
				for( int index = fromRivalStartIndex ; index <= fromRivalEndIndex ; index++ ) {
					orderedList_.Add( new RankEntryPair() { rank = index + 1, entry = m_Entries[ index ] } );
				}
			}

			return true;
		}

		/// <summary>
		/// Counts entries that score above zero. A missing list gives 0, and the method returns
		/// true in every case.
		/// </summary>
		public bool TryGetNumEntriesWithValidScores( out int num_ ) {
			num_ = 0;

			for( int index = 0 ; m_Entries != null && index < m_Entries.Count ; index++ ) {
				if( m_Entries[index].score > 0 ) {
					num_++;
				}
			}

			return true;
		}
	}
}
