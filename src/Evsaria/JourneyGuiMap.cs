using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// The scrolling journey map: its nodes are its child JourneyGuiMapNodes. It places the local
	/// user's avatar on the node that progression reached and, once the journey has loaded, acts
	/// on how the last game asked to come back (Main.returnToJourneyStyle): Restart asks for the
	/// level just played again, Next walks the avatar on from a level to the next level or gate and
	/// from a bonus room opens the next bonus room, Stay and None leave the map as it is.
	/// </summary>
	public class JourneyGuiMap : MonoBehaviour
	{
		public delegate void JourneyGuiMapEventHandler<T>(T args_);

		/// <summary>
		/// Scene name, journey node name and whether it has a cutscene (never, on a restart).
		/// </summary>
		public static event JourneyGuiMapEventHandler<EventArgsStringStringBool> LevelRestartRequestedEvent;

		[SerializeField]
		private UIScrollView m_ScrollView;

		/// <summary>
		/// The map content the avatars scroll with.
		/// </summary>
		[SerializeField]
		private Transform m_AvatarParent;

		/// <summary>
		/// Seconds the avatar waits on the played node before walking on to the next one.
		/// </summary>
		[SerializeField]
		private float m_MoveToNextNodeDelay = 1.0f;

		private Dictionary<string, JourneyGuiMapNode> m_MapNodes = new Dictionary<string, JourneyGuiMapNode>();
		private JourneyGuiAvatar m_LocalAvatar;

		protected void SafeSendEvent<T>(JourneyGuiMapEventHandler<T> event_, T args_)
		{
			if (event_ != null)
			{
				event_(args_);
			}
		}

		private void Start()
		{
			foreach (JourneyGuiMapNode node in GetComponentsInChildren<JourneyGuiMapNode>(true))
			{
				if (!string.IsNullOrEmpty(node.journeyNodeName))
				{
					m_MapNodes[node.journeyNodeName] = node;
				}
			}
			StartCoroutine(ActOnReturnToJourney());
		}

		private void OnEnable()
		{
			Progression.LocalProgressionLoadedEvent += HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent += HandleProgressionLoadedEvent;
		}

		private void OnDisable()
		{
			Progression.LocalProgressionLoadedEvent -= HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent -= HandleProgressionLoadedEvent;
		}

		/// <summary>
		/// Waits one frame, so every journey panel has run its own Start (which hides it) before
		/// a restart request, the next bonus room or the avatar's arrival opens the objective.
		/// </summary>
		private IEnumerator ActOnReturnToJourney()
		{
			yield return null;

			if (Main.instance.user.progression.isLocalReady)
			{
				PlaceLocalAvatar();
			}

			ProgressionJourneyEntry playedBonusEntry = FindBonusEntryPlayedBeforeNext();
			if (Main.instance.returnToJourneyStyle == Main.ReturnToJourneyStyle.Restart)
			{
				CenterScrollViewOnMapNode(Main.instance.loadedJourneyNodeName, false);
				SafeSendEvent(LevelRestartRequestedEvent, new EventArgsStringStringBool(Main.instance.loadedSceneName, Main.instance.loadedJourneyNodeName, false));
			}
			else if (playedBonusEntry != null)
			{
				// The next bonus room when progression has it unlocked, else the room just played.
				ProgressionJourneyEntry nextBonusEntry = Main.instance.user.progression.FindBonusEntryByNodeIndex(playedBonusEntry.nodeIndex + 1);
				JourneyGuiMapNode nextBonusNode;
				if (nextBonusEntry != null && FindMapNode(nextBonusEntry.nodeName, out nextBonusNode))
				{
					JourneyGuiMapNodeLevel room = (JourneyGuiMapNodeLevel)nextBonusNode;
					CenterScrollViewOnMapNode(room.journeyNodeName, true);
					SafeSendEvent(LevelRestartRequestedEvent, new EventArgsStringStringBool(room.sceneName, room.journeyNodeName, room.hasCutscene));
				}
				else
				{
					CenterScrollViewOnMapNode(playedBonusEntry.nodeName, false);
				}
			}
		}

		/// <summary>
		/// The bonus room just played, when the game came back with Next from one; else null.
		/// </summary>
		private ProgressionJourneyEntry FindBonusEntryPlayedBeforeNext()
		{
			ProgressionJourneyEntry entry = Main.instance.user.progression.FindEntryByNodeName(Main.instance.loadedJourneyNodeName);
			return (Main.instance.returnToJourneyStyle == Main.ReturnToJourneyStyle.Next && entry != null
				&& entry.style == ProgressionJourneyEntry.Style.Bonus) ? entry : null;
		}

		private void HandleProgressionLoadedEvent(EventArgsUserBoolString args_)
		{
			if (m_LocalAvatar == null && args_.user == Main.instance.user)
			{
				PlaceLocalAvatar();
			}
		}

		/// <summary>
		/// Puts the avatar on the furthest level or gate reached; after Next from a level, on the
		/// node just played, from where it walks to the next node if progression has unlocked it.
		/// </summary>
		private void PlaceLocalAvatar()
		{
			Progression progression = Main.instance.user.progression;
			JourneyGuiMapNode node = null;
			JourneyGuiMapNode nextNode = null;

			if (Main.instance.returnToJourneyStyle == Main.ReturnToJourneyStyle.Next && FindBonusEntryPlayedBeforeNext() == null
				&& FindMapNode(Main.instance.loadedJourneyNodeName, out node))
			{
				nextNode = node.nextNode;
				if (nextNode != null && progression.FindEntryByNodeName(nextNode.journeyNodeName) == null)
				{
					nextNode = null;
				}
			}
			else if (progression.lastLevelOrGateEntry != null)
			{
				FindMapNode(progression.lastLevelOrGateEntry.nodeName, out node);
			}

			if (node == null)
			{
				return;
			}

			m_LocalAvatar = JourneyGuiAvatar.Create(Main.instance.user.baasId, m_AvatarParent);
			if (m_LocalAvatar == null)
			{
				return;
			}

			m_LocalAvatar.SetPositionToMapNode(node);
			if (nextNode != null)
			{
				m_LocalAvatar.MoveToMapNodeAlongPath(nextNode, m_MoveToNextNodeDelay);
				CenterScrollViewOnMapNode(nextNode.journeyNodeName, true);
			}
			else
			{
				CenterScrollViewOnMapNode(node.journeyNodeName, false);
			}
		}

		private bool FindMapNode(string nodeName_, out JourneyGuiMapNode node_)
		{
			node_ = null;
			return !string.IsNullOrEmpty(nodeName_) && m_MapNodes.TryGetValue(nodeName_, out node_);
		}

		/// <summary>
		/// Scrolls the map so the named node is in the middle (kept within the map's bounds):
		/// springing there when animated, else at once.
		/// </summary>
		public void CenterScrollViewOnMapNode(string nodeName_, bool isAnimated_)
		{
			JourneyGuiMapNode node;
			if (!FindMapNode(nodeName_, out node))
			{
				Helpers.LogWarning("JourneyGuiMap: no map node named '" + nodeName_ + "'");
				return;
			}

			NguiExtensionUICenterOnChildWithBounds center = m_ScrollView.GetComponent<NguiExtensionUICenterOnChildWithBounds>();
			if (center == null)
			{
				center = m_ScrollView.gameObject.AddComponent<NguiExtensionUICenterOnChildWithBounds>();
			}
			center.CenterOn(node.transform, true, true);
			// Left on, the centring would pull the map back whenever the player scrolls it.
			center.enabled = false;

			SpringPanel spring = m_ScrollView.GetComponent<SpringPanel>();
			if (!isAnimated_ && spring != null)
			{
				// A spring this stiff arrives within the next frame.
				spring.strength = 1000.0f;
			}
		}
	}
}
