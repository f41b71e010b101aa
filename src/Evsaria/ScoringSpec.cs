using System;
using System.Collections.Generic;

using UnityEngine;

using Lanviria;

namespace Evsaria {
	//--------------------------------------------------------------------------------
	// ScoringSpec
	//--------------------------------------------------------------------------------
	[System.Serializable]
	public class ScoringSpec {

		//--------------------------------------------------------------------------------
		// members
		private int[] m_StarThresholds = new int[3];
		
		[SerializeField]
		private float m_TargetTime = 30f;		// seconds

		[SerializeField]
		[Range(0.001f, 1.0f)]
		private float[] m_StarScoringThresholdPercentages = new float[3];
		
		private int m_MaxPossiblePinScore = -1;
		private int m_MaxPossibleTotalScore = -1;

		//--------------------------------------------------------------------------------
		// properties
		public int[] starThresholds { get { return m_StarThresholds; } }
		public float[] starScoringThresholdPercentages { get { return m_StarScoringThresholdPercentages; } }
		public float targetTime { get { return m_TargetTime; } }
		public int maxPossiblePinScore { get { return m_MaxPossiblePinScore; } }
		public int maxPossibleTotalScore { get { return m_MaxPossibleTotalScore; } }

		//--------------------------------------------------------------------------------
		// functions

		// autogenerate star threshold values
		public void AutoGenerateStarThresholds() {

			// override values for per-level specs if necessary
			LevelSpecOverride specOverride = null;
			// An override replaces only the 1-star and 3-star percentages; the 2-star value is
			// always derived below.
			if (GlobalConfig.instance.TryGetLevelSpecOverride(Main.instance.loadedSceneName, out specOverride)) {
				m_StarScoringThresholdPercentages[0] = specOverride.pinScorePercent1Star;
				m_StarScoringThresholdPercentages[2] = specOverride.pinScorePercent3Star;
			}

			// always calculate the middle point
			m_StarScoringThresholdPercentages[1] = m_StarScoringThresholdPercentages[0] + ((m_StarScoringThresholdPercentages[2] - m_StarScoringThresholdPercentages[0]) * 0.5f);

			// gather the score values of all collectable pins
			List<int> allValuesList = new List<int>(Game.instance.numAllCollectablePins * 3);

			List<Toy> pinList = Game.instance.GetPinList();
			for (int ii = 0; ii < pinList.Count; ii++) {
				AutoGenerateStarThresholdAddEntry((Pin)pinList[ii], allValuesList);
			}

			// sort the list
			allValuesList.Sort();

			// iterate the sorted list, applying an increasing speed multiplier to each value and adding to the max possible
			m_MaxPossiblePinScore = 0;
			int speedMultiplier = 1;

			for (int ii = 0; ii < allValuesList.Count; ii++) {
				// Each collection raises the multiplier by one, so values 10, 20, 30 give 10*1 +
				// 20*2 + 30*3 = 140.
				m_MaxPossiblePinScore += allValuesList[ii] * speedMultiplier;
				speedMultiplier++;
			}

			// store star thresholds based on sorted list of all possible pin score values (this is because the spec can be
			// overridden at level load time)
			if (m_MaxPossiblePinScore > 0) {
				// Truncated to int, so 140 at 0.4 gives 56.
				m_StarThresholds[0] = (int)(m_MaxPossiblePinScore * m_StarScoringThresholdPercentages[0]);
				m_StarThresholds[1] = (int)(m_MaxPossiblePinScore * m_StarScoringThresholdPercentages[1]);
				m_StarThresholds[2] = (int)(m_MaxPossiblePinScore * m_StarScoringThresholdPercentages[2]);
			}

			// max possible score is the max pin score, plus the max multiplier times the top collector bucket score
			m_MaxPossibleTotalScore = m_MaxPossiblePinScore + (speedMultiplier * GlobalConfig.instance.topBucketScores[2]);

			// add in the collect all pins bonus points
			m_MaxPossibleTotalScore += Game.instance.scoringSystem.collectAllBonus;
		}


		//--------------------------------------------------------------------------------
		private void AutoGenerateStarThresholdAddEntry(Pin pin_, List<int> allValuesList_) { 
	
			// only consider collectable pins for the max because others are not to be included in the goal check otherwise
			if (pin_.isCollectable) { 
				allValuesList_.Add(pin_.pinSpec.score);

				// Capped pins also score once for each shell layer, at the pin score times the
				// shell multiplier.
				if (pin_.shell == Pin.Shell.Cap) {
					for (int jj = 0; jj < pin_.pinShellSpec.numShellLayers; jj++) {
						// truncate to int
						allValuesList_.Add((int)((float)pin_.score * pin_.pinShellSpec.basePinScoreMultipler));
					}
				}
			}
		}
	}
}
