/*
 * Gate node entry whose only state beyond the base fields is completion. Both Create overloads
 * build the "GateNNN" name from the index and then resolve the journey node index from that name,
 * so the name must be set first.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Evsaria {
	public class ProgressionJourneyEntryGate : ProgressionJourneyEntry {

		//--------------------------------------------------------------------------------
		// constructor
		public ProgressionJourneyEntryGate() {
		}



		//--------------------------------------------------------------------------------
		// static functions
		public static ProgressionJourneyEntryGate Create(Dictionary<string, object> dict_) {
			ProgressionJourneyEntryGate gateEntry = new ProgressionJourneyEntryGate();

			gateEntry.m_Style = Style.Gate;
			gateEntry.FromDictionary(dict_);
			gateEntry.m_NodeName = string.Format("Gate{0:000}", gateEntry.m_NodeIndex);
			gateEntry.m_JourneyNodeIndex = EvsariaHelpers.JourneyNodeIndexFromNodeName(gateEntry.m_NodeName);

			return gateEntry;
		}


		//--------------------------------------------------------------------------------
		public static ProgressionJourneyEntryGate Create(int nodeNumber_) { 
			ProgressionJourneyEntryGate gateEntry = new ProgressionJourneyEntryGate();

			gateEntry.m_Style = Style.Gate;
			gateEntry.m_NodeIndex = nodeNumber_;
			gateEntry.m_NodeName = string.Format("Gate{0:000}", gateEntry.m_NodeIndex);
			gateEntry.m_JourneyNodeIndex = EvsariaHelpers.JourneyNodeIndexFromNodeName(gateEntry.m_NodeName);

			return gateEntry;
		}


		//--------------------------------------------------------------------------------
		// functions

		public bool UpdateGateEntry(bool isComplete_) {
			bool changed = false;

			// update level complete
			if ((m_IsComplete == false) && (isComplete_ == true)) {
				m_IsComplete = isComplete_;
				changed = true;
			}

			return changed;
		}


		//--------------------------------------------------------------------------------
		public override bool UpdateFromDictionary(Dictionary<string, object> dict_) {
			// Parsing into a throwaway entry lets the usual merge rule apply, so saved data can
			// mark the gate done but never undo it.
			ProgressionJourneyEntryGate updatedEntryGate = new ProgressionJourneyEntryGate();

			updatedEntryGate.FromDictionary(dict_);

			return UpdateGateEntry(updatedEntryGate.isComplete);
		}
		
	}
}
