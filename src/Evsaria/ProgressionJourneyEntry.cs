/*
 * Holds one journey node's saved progress and converts it to and from a string-keyed dictionary.
 * SmartCreate picks the subclass from the node name's prefix. Each subclass's Create sets the
 * style, reads the dictionary through FromDictionary, then builds the node name from the index it
 * read. Subclass overrides of FromDictionary and ToDictionary call the base first, so "id" and
 * "done" are handled here, and UpdateFromDictionary merges newer saved data into an existing
 * entry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evsaria {
	public abstract class ProgressionJourneyEntry {
		
		//--------------------------------------------------------------------------------
		// constants
		private static readonly string TAG = typeof(ProgressionJourneyEntry).Name;


		//--------------------------------------------------------------------------------
		// constants
		public enum Style {
			Level,
			Gate,
			Bonus
		}


		//--------------------------------------------------------------------------------
		// members
		protected Style m_Style;
		protected int m_NodeIndex;
		protected string m_NodeName;
		/// <summary>
		/// Stays -1 unless a subclass's Create looks it up from the node name; bonus entries never
		/// set it.
		/// </summary>
		protected int m_JourneyNodeIndex = -1;
		protected bool m_IsComplete;

	
		//--------------------------------------------------------------------------------
		// properties
		public Style style { get { return m_Style; } }
		public int nodeIndex { get { return m_NodeIndex; } }
		public string nodeName { get { return m_NodeName; } }
		public int journeyNodeIndex { get { return m_JourneyNodeIndex; } }
		public bool isComplete { get { return m_IsComplete; } }
	
		
		//--------------------------------------------------------------------------------
		// constructor
		protected ProgressionJourneyEntry() {
		}


		//--------------------------------------------------------------------------------
		// static functions
		public static ProgressionJourneyEntry SmartCreate(string journeyNodeName_, Dictionary<string, object> dict_) {
			ProgressionJourneyEntry entry = null;

			// Only the prefix is checked: "Level012" goes to the level entry, and the index comes
			// from the dictionary's "id", not from the name.
			if (journeyNodeName_.StartsWith("Level")) {
				entry = ProgressionJourneyEntryLevel.Create(dict_);
			} else if (journeyNodeName_.StartsWith("Gate")) {
				entry = ProgressionJourneyEntryGate.Create(dict_);
			} else if (journeyNodeName_.StartsWith("Bonus")) {
				entry = ProgressionJourneyEntryBonus.Create(dict_);
			} else {
				// An unmatched prefix is logged and null is returned, so callers must check the
				// result.
				Lanviria.Helpers.LogError(TAG + ": Undefined style based off of name");
			}

			return entry;
		}


		//--------------------------------------------------------------------------------
		public abstract bool UpdateFromDictionary(Dictionary<string, object> dict_);


		//--------------------------------------------------------------------------------
		// functions
		public virtual void FromDictionary(Dictionary<string, object> dict_) {

			if (dict_ != null) {
				object objTemp;

				if (dict_.TryGetValue("id", out objTemp)) { m_NodeIndex = Convert.ToInt32(objTemp); }
				// Only the number 1 counts as done; 0 or any other number leaves the entry
				// incomplete, and an absent key keeps the current value.
				if (dict_.TryGetValue("done", out objTemp)) { m_IsComplete = (Convert.ToInt32(objTemp) == 1) ? true : false; }
			}
		}
		

		//--------------------------------------------------------------------------------
		public virtual Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = new Dictionary<string, object>();

			dict["id"] = m_NodeIndex;
			dict["done"] = (m_IsComplete == true) ? 1 : 0;

			return dict;
		}
	}
}
