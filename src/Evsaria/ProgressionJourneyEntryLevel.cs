/*
 * Level node entry that adds best-result stats, an attempt count and a version to the base fields.
 * Data arrives either from a saved dictionary through FromDictionary, or from a finished play
 * through UpdateLevelEntry, which keeps the best value of each stat; UpdateFromDictionary feeds a
 * parsed dictionary through that same merge. ToDictionary writes the short keys back, rounding the
 * two float stats before they are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Evsaria {
	public class ProgressionJourneyEntryLevel : ProgressionJourneyEntry {

		//--------------------------------------------------------------------------------
		// members
		private int m_TotalScore;
		private float m_MaxTotalScorePercent;
		private int m_StarRating;
		/// <summary>
		/// Time of the play that last improved any other stat, not the best time.
		/// </summary>
		private float m_TotalTime;
		private int m_ExitCollectorTier;
		/// <summary>
		/// Raised by one on each UpdateLevelEntry call, including merges from a dictionary.
		/// </summary>
		private int m_Attempts;
		private float m_Version;

	
		//--------------------------------------------------------------------------------
		// properties
		public int totalScore { get { return m_TotalScore; } }
		public float maxTotalScorePercent { get { return m_MaxTotalScorePercent; } }
		public int starRating { get { return m_StarRating; } }
		public float totalTime { get { return m_TotalTime; } }
		public int exitCollectorTier { get { return m_ExitCollectorTier; } }
		public int attempts { get { return m_Attempts; } }
		public float version { get { return m_Version; } }
		
		//--------------------------------------------------------------------------------
		// constructor
		public ProgressionJourneyEntryLevel() {
		}



		//--------------------------------------------------------------------------------
		// static functions
		public static ProgressionJourneyEntryLevel Create(Dictionary<string, object> dict_) {
			ProgressionJourneyEntryLevel levelEntry = new ProgressionJourneyEntryLevel();

			levelEntry.m_Style = Style.Level;
			levelEntry.FromDictionary(dict_);
			levelEntry.m_NodeName = string.Format("Level{0:000}", levelEntry.m_NodeIndex);
			// The name must be built before this lookup, which reads it; e.g. index 12 gives
			// "Level012".
			levelEntry.m_JourneyNodeIndex = EvsariaHelpers.JourneyNodeIndexFromNodeName(levelEntry.m_NodeName);

			return levelEntry;
		}


		//--------------------------------------------------------------------------------
		public static ProgressionJourneyEntryLevel Create(int nodeNumber_) { 
			ProgressionJourneyEntryLevel levelEntry = new ProgressionJourneyEntryLevel();

			levelEntry.m_Style = Style.Level;
			levelEntry.m_NodeIndex = nodeNumber_;
			levelEntry.m_NodeName = string.Format("Level{0:000}", levelEntry.m_NodeIndex);
			levelEntry.m_JourneyNodeIndex = EvsariaHelpers.JourneyNodeIndexFromNodeName(levelEntry.m_NodeName);

			return levelEntry;
		}

		
		//--------------------------------------------------------------------------------
		// functions
		public bool UpdateLevelEntry(bool isComplete_, int totalScore_, float maxTotalScorePercent_, int starRating_, float totalTime_, int exitCollectorTier_) {
			bool changed = false;

			// update level complete
			if ((m_IsComplete == false) && (isComplete_ == true)) { 
				m_IsComplete = isComplete_;
				changed = true;
			}

			// update level score
			if (totalScore_ > m_TotalScore) {
				m_TotalScore = totalScore_;
				changed = true;
			}

			// update level score percentage
			if (maxTotalScorePercent_ > m_MaxTotalScorePercent) {
				m_MaxTotalScorePercent = maxTotalScorePercent_;
				changed = true;
			}

			// update level star rating
			if (starRating_ > m_StarRating) { 
				m_StarRating = starRating_;
				changed = true;
			}

			// update active exit collector tier
			if (exitCollectorTier_ > m_ExitCollectorTier) { 
				m_ExitCollectorTier = exitCollectorTier_;
				changed = true;
			}

			// if we need to update any of the previous fields, we need to update the time no matter what
			if (changed) { m_TotalTime = totalTime_; }

			// update version number and attempts
			m_Version = Main.baasAppVersionNumber;
			m_Attempts++;
			// Since attempts and version change on every call, the method returns true even when
			// no stat improved.
			changed = true;


			return changed;
		}


		//--------------------------------------------------------------------------------
		public override void FromDictionary(Dictionary<string, object> dict_) {
			base.FromDictionary(dict_);

			if (dict_ != null) {
				object objTemp;

				// Absent keys keep their current values, so on a fresh entry they read as zero.
				if (dict_.TryGetValue("pts", out objTemp)) { m_TotalScore = Convert.ToInt32(objTemp); }
				if (dict_.TryGetValue("mtsp", out objTemp)) { m_MaxTotalScorePercent = Convert.ToSingle(objTemp); }
				if (dict_.TryGetValue("star", out objTemp)) { m_StarRating = Convert.ToInt32(objTemp); }
				if (dict_.TryGetValue("t", out objTemp)) { m_TotalTime = Convert.ToSingle(objTemp); }
				if (dict_.TryGetValue("exit", out objTemp)) { m_ExitCollectorTier = Convert.ToInt32(objTemp); }
				if (dict_.TryGetValue("atmp", out objTemp)) { m_Attempts = Convert.ToInt32(objTemp); }
				if (dict_.TryGetValue("v", out objTemp)) { m_Version = Convert.ToSingle(objTemp); }
			}
		}


		//--------------------------------------------------------------------------------
		public override Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = base.ToDictionary();

			dict["pts"] = m_TotalScore;
			dict["mtsp"] = (float)Math.Round(m_MaxTotalScorePercent, 6);	// round to 6 decimals (needed to counter an annoying floating point conversion issue)
			dict["star"] = m_StarRating;
			// For example 12.3456 seconds is written as 12.35.
			dict["t"] = (float)Math.Round(m_TotalTime, 2);					// second param is the number of decimal digits to round to
			dict["exit"] = m_ExitCollectorTier;
			dict["atmp"] = m_Attempts;
			dict["v"] = m_Version;

			return dict;
		}


		//--------------------------------------------------------------------------------
		public override bool UpdateFromDictionary(Dictionary<string, object> dict_) {
			// A blank entry parses the dictionary, so keys absent from it read as zero or false;
			// under the merge rules these cannot lower stored stats, but when any stat improves, a
			// missing "t" sets the stored time to 0.
			ProgressionJourneyEntryLevel updatedEntryLevel = new ProgressionJourneyEntryLevel();

			updatedEntryLevel.FromDictionary(dict_);

			return UpdateLevelEntry(	updatedEntryLevel.isComplete,
										updatedEntryLevel.totalScore,
										updatedEntryLevel.maxTotalScorePercent,
										updatedEntryLevel.starRating,
										updatedEntryLevel.totalTime,
										updatedEntryLevel.exitCollectorTier
			);

		}
	}
}
