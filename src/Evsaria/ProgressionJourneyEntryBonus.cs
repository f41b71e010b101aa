/*
 * Bonus node entry that reuses all of the level entry's stats, serialization and merge rules,
 * differing only in its style and its "BonusNNN" name.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Evsaria {
	public class ProgressionJourneyEntryBonus : ProgressionJourneyEntryLevel {

		//--------------------------------------------------------------------------------
		// constructor
		public ProgressionJourneyEntryBonus() {
		}

		
		//--------------------------------------------------------------------------------
		// static functions
		public static ProgressionJourneyEntryBonus Create(Dictionary<string, object> dict_) {
			ProgressionJourneyEntryBonus bonusEntry = new ProgressionJourneyEntryBonus();

			bonusEntry.m_Style = Style.Bonus;
			bonusEntry.FromDictionary(dict_);
			// The index is zero-padded to three digits, e.g. 7 gives "Bonus007"; unlike level and
			// gate entries, no journey node index is looked up, so it stays -1.
			bonusEntry.m_NodeName = string.Format("Bonus{0:000}", bonusEntry.m_NodeIndex);

			return bonusEntry;
		}


		//--------------------------------------------------------------------------------
		public static ProgressionJourneyEntryBonus Create(int nodeNumber_) {
			ProgressionJourneyEntryBonus bonusEntry = new ProgressionJourneyEntryBonus();

			bonusEntry.m_Style = Style.Bonus;
			bonusEntry.m_NodeIndex = nodeNumber_;
			bonusEntry.m_NodeName = string.Format("Bonus{0:000}", bonusEntry.m_NodeIndex);

			return bonusEntry;
		}


		//--------------------------------------------------------------------------------
		// functions
		public bool UpdateBonusEntry(bool isComplete_, int totalScore_, float maxTotalScorePercent_, int starRating_, float totalTime_, int exitCollectorTier_) {
			// Uses the same keep-the-best merge as a level entry, so it returns true on every call
			// and counts one attempt.
			return UpdateLevelEntry(isComplete_, totalScore_, maxTotalScorePercent_, starRating_, totalTime_, exitCollectorTier_);
		}
	}
}
