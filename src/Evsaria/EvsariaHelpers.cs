/*
 * Static helpers for level setup and the journey map: placing extra pins of a style across the
 * game's pin containers, turning level and journey node names into display names and journey
 * indices and back, and finding a scene's localized objective text. The two journey index routines
 * share one layout, where each run of GlobalConfig.instance.numLevelsPerGate levels is preceded by
 * a gate, so each inverts the other.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Evsaria
{
	public class EvsariaHelpers
	{
		public enum PowerupStyle
		{
			Fire = 0,
			Teleport,
			Vacuum
		};
		public static float authoredScreenHeight = 1136.0f;
		/// <summary>
		/// Read from the enum by reflection, so it follows any values added to PowerupStyle; with
		/// Fire, Teleport and Vacuum it is 3.
		/// </summary>
		public static int numPowerupStyles = System.Enum.GetValues(typeof(PowerupStyle)).Length;

		/// <summary>
		/// Creates new pins of style_ until the level's count of that style reaches count_,
		/// returning only the pins it made. Pass one serves containers whose hint requires this
		/// style but which hold none, picking them in random order and dropping each once it gets a
		/// pin. If still short, pass two draws from every container weighted by its empty spots.
		/// Example: count_ 5 with 2 existing and two hinted, empty containers with room gives one
		/// pin to each, then one weighted draw. If the level already has count_ or more, the list
		/// comes back empty.
		/// </summary>
		public static List<Pin> EvenlyDistributeSpecialPins(Pin.Style style_, int count_)
		{
			List<Pin> returnVal = new List<Pin>();
			List<PinContainer> pinContainerList = new List<PinContainer>();

			int totalCountOfStyle = 0;
			for ( int i = 0; i < Game.instance.pinContainerList.Count; ++i )
			{
				int tmpCountOfStyle = Game.instance.pinContainerList[i].GetCountOfStyle(style_);
				totalCountOfStyle += tmpCountOfStyle;
				// Every container adds to the running total, but only hinted containers holding
				// none of the style become first-pass candidates; a hinted one with no room is
				// logged and skipped.
				if ( Game.instance.pinContainerList[i].HasHintRequiresStyle(style_) &&
					 (tmpCountOfStyle == 0) )
				{
					if ( Game.instance.pinContainerList[i].GetNumEmptySpotsForStyle(style_) > 0 )
					{ pinContainerList.Add(Game.instance.pinContainerList[i]); }
					else
					{ Debug.LogWarning("Pin Container " + Game.instance.pinContainerList[i].name + " requires pin of style " + style_ + " but doesn't have any more room"); }
				}
			}

			Pin tmpPin = null;

			// i only caps the passes at the starting number of candidates; the running total rises
			// on every pass.
			for( int i = pinContainerList.Count - 1; (i >= 0) && (totalCountOfStyle < count_); --i, ++totalCountOfStyle )
			{
				int pickedIndex = Random.Range(0, pinContainerList.Count);
				tmpPin = pinContainerList[pickedIndex].FillRandomEmptySpotWithNewPin(style_);
				if ( tmpPin != null )
				{
					pinContainerList.RemoveAt(pickedIndex);
					returnVal.Add(tmpPin);
				}
			}

			if ( totalCountOfStyle < count_ )
			{
				List<PinContainer> tmpPinContainerList = new List<PinContainer>();

				// A container appears once per empty spot, so a random index favours containers
				// with more room, and removing one entry per placed pin keeps the weighting in
				// step with the room left.
				for ( int i = 0; i < Game.instance.pinContainerList.Count; ++i )
				{
					for ( int j = 0; j < Game.instance.pinContainerList[i].GetNumEmptySpotsForStyle(style_); ++j )
					{
						tmpPinContainerList.Add(Game.instance.pinContainerList[i]);
					}
				}

				// Stops at the target or when no entries remain, so the level can end up with
				// fewer than count_ pins when the containers run out of room.
				for( ; (totalCountOfStyle < count_) && (tmpPinContainerList.Count > 0); ++totalCountOfStyle )
				{
					int pickedIndex = Random.Range(0, tmpPinContainerList.Count);
					tmpPin = tmpPinContainerList[pickedIndex].FillRandomEmptySpotWithNewPin(style_);
					if ( tmpPin != null )
					{
						tmpPinContainerList.RemoveAt(pickedIndex);
						returnVal.Add(tmpPin);
					}
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Rebuilds the name with a space before its number, re-appended from the parsed int, which
		/// carries no leading zeros. Null or empty input gives null, and a name without a number
		/// comes back unchanged.
		/// </summary>
		public static string FriendlyLevelName(string levelName_)
		{
			if ( !string.IsNullOrEmpty(levelName_) )
			{
				string tmpLevelName = string.Copy(levelName_);

				int trailingInt = -1;
				if( Lanviria.Helpers.ExtractIntFromString(tmpLevelName, ref trailingInt) )
				{
					Lanviria.Helpers.RemoveTrailingIntFromString(ref tmpLevelName);
					tmpLevelName = tmpLevelName + " " + trailingInt;
				}

				return tmpLevelName;
			}

			return null;
		}

		/// <summary>
		/// Maps a Level or Gate node name to its slot in the journey; any other name logs an error
		/// and returns -1.
		/// </summary>
		public static int JourneyNodeIndexFromNodeName(string nodeName_)
		{
			int returnInt = -1;
			int serialNumber = -1;

			Lanviria.Helpers.ExtractIntFromString(nodeName_, ref serialNumber);

			// StartsWith is case-sensitive here, so only names beginning with a capitalised Level
			// or Gate match.
			if ( nodeName_.StartsWith("Level") )
			{
				// level label "level001" becomes (001 - 1) / 3 where 3 is the number of levels per gate
				// this give us the additional gates the player must pass through to get to the level
				// then we add the level number and those gates to get ahead to the index in the journey
				int addGates = (serialNumber - 1) / GlobalConfig.instance.numLevelsPerGate;
				returnInt = serialNumber + addGates;
			}
			else if ( nodeName_.StartsWith("Gate") )
			{
				// a Gate's node label like "Gate003" is the gate's ordinal and each gate follows a full set of levels
				// therefore, label 003 * 3 levels per gate + the 3 gates up to and including this one
				int indexOfLastLevelDivTotalLevels = serialNumber;
				// With 3 levels per gate, Gate002 gives 2 * 3 + 2 = 8, the slot right after
				// Level006 at 7.
				returnInt = indexOfLastLevelDivTotalLevels * GlobalConfig.instance.numLevelsPerGate + serialNumber;
			}
			else
			{ Lanviria.Helpers.LogError("Only Levels and Gates have a valid journey node index"); }

			return returnInt;
		}

		/// <summary>
		/// Inverse of JourneyNodeIndexFromNodeName: every numLevelsPerGate + 1 slots begin with a
		/// gate, so index 0 is Gate000.
		/// </summary>
		public static string JourneyNodeNameFromJourneyNodeIndex(int journeyNodeIndex_)
		{
			string returnString = null;
			int gatesUpToIndex = journeyNodeIndex_ / (GlobalConfig.instance.numLevelsPerGate + 1);
			// With 3 levels per gate, index 8 gives 8 / 4 = 2 with remainder 0, so Gate002, while
			// index 5 gives 1 with remainder 1, so it is a level.
			bool isGate = ((journeyNodeIndex_ % (GlobalConfig.instance.numLevelsPerGate + 1)) == 0);

			if ( isGate )
			{ returnString = string.Format("Gate{0:000}", gatesUpToIndex); }
			else
			{
				// Subtracting the gates passed turns index 5 into Level004; names are zero-padded
				// to three digits.
				int levelNum = journeyNodeIndex_ - gatesUpToIndex;
				returnString = string.Format("Level{0:000}", levelNum);
			}

			return returnString;
		}

		/// <summary>
		/// Looks up the scene's own objective key and falls back to the shared default when the
		/// lookup returns the key itself, which is taken as a miss.
		/// </summary>
		public static string ObjectiveDescriptionFromSceneName( string sceneName_ )
		{
			string objectiveKey = sceneName_ + "_objective";
			string returnText = Localization.Localize( objectiveKey );
			if( returnText == objectiveKey )
			{ returnText = Localization.Localize( "Default_objective" ); }
			return returnText;
		}

	}
}
