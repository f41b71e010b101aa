/*
 * Shows a paused tutorial that marks each game-ending collector bucket with a carrot. Game's
 * explain event shows it after a short delay unless the game has ended by then. Showing fades it
 * in and pauses play, and each frame the carrots follow their buckets on screen. The resume button
 * hides it and raises finished, then resume, while a reset or the start of the game-over screen
 * hides it without either event.
 */
using UnityEngine;
using System.Collections;
using System;
using Lanviria;// Using for Helpers, PresentationEffect

namespace Evsaria
{
	public class HudGuiFtueCollectorBuckets : HudGuiFtue
	{
		private class CollectorBucketCarrotPair
		{
			public GameObject collectorBucket;
			public GameObject carrot;
		}
		
		public static event HudGuiFtueEventHandler<EventArgs>
			StartedExplainingCollectorBucketsEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			FinishedExplainingCollectorBucketsEvent;
		
		public enum State
		{
			None,
			Hidden,
			Showing
		}
		
		public bool isShowing { get { return m_State == State.Showing; } }
		
		protected State m_State;
		[SerializeField]
		private UIButton m_ResumeButton;
		
		private float m_Delay = .025f;
		
		[SerializeField]
		private GameObject[] m_Carrots;
		/// <summary>
		/// Filled once in Start; for example index 0 holds the object named Bucket1 paired with
		/// m_Carrots[0].
		/// </summary>
		private CollectorBucketCarrotPair[] m_CollectorBucketCarrotPairs;
		
		protected void OnEnable ()
		{
			Game.ResetEvent += HandleGameResetEvent;
			Game.ExplainCollectorBucketsEvent += HandleExplainCollectorBucketsEvent;
			Game.ShowingGameOverStartedEvent += HandleHideEvent;
		}
		
		protected void OnDisable ()
		{
			Game.ResetEvent -= HandleGameResetEvent;
			Game.ExplainCollectorBucketsEvent -= HandleExplainCollectorBucketsEvent;
			Game.ShowingGameOverStartedEvent -= HandleHideEvent;
		}
		
		protected void HandleGameResetEvent (EventArgs args_)
		{
			ChangeState (State.Hidden);
		}
		
		private void HandleExplainCollectorBucketsEvent (EventArgsInt args_)
		{
			StartCoroutine (DelayShow (m_Delay, args_.i));
		}
		
		private void HandleHideEvent (EventArgs args_)
		{
			ChangeState (State.Hidden);
		}
		
		/// <summary>
		/// Finished is raised before resume, so its listeners see the overlay already hidden.
		/// </summary>
		protected void OnResumeButtonClick ()
		{
			FinishEffectCallback ();
			
			SafeSendBaseResumeEvent ();
		}
		
		protected void Start ()
		{
			var collectorBuckets = new System.Collections.Generic.List<CollectorBucket>(FindObjectsOfType<CollectorBucket>());
			
			
			// Walks backwards so RemoveAt does not shift entries that are still to be checked.
			for(int j = collectorBuckets.Count-1; j >= 0; j--)
			{
				if(!collectorBuckets[j].isGameEnder) collectorBuckets.RemoveAt(j);
			}
			
			
			// Sized by the game-ending buckets found; three of them give pairs 0 to 2, matched to
			// objects named Bucket1 to Bucket3 and to the first three carrots.
			m_CollectorBucketCarrotPairs = new CollectorBucketCarrotPair[collectorBuckets.Count];
			
			for(var i = 0; i < m_CollectorBucketCarrotPairs.Length; i++)
			{
				for(var j = 0; j < collectorBuckets.Count; j++)
				{
					if(collectorBuckets[j].name == "Bucket" + (i+1))
					{
						var coPair = new CollectorBucketCarrotPair();
						coPair.collectorBucket = collectorBuckets[j].gameObject;
						coPair.carrot = m_Carrots[i];
						m_CollectorBucketCarrotPairs[i] = coPair;
						break;
					}
				}
			}
			
			// m_State starts as None, so this first change to Hidden always runs and deactivates
			// the widget.
			ChangeState (State.Hidden);
			
		}
		
		private IEnumerator DelayShow (float delay_, int tier_)
		{
			yield return new WaitForSeconds (delay_);
			// Skips showing if the game ended during the delay.
			if(!Game.instance.isGameOver)
			{
				ChangeState (State.Showing);
				SafeSendEvent<EventArgs> (StartedExplainingCollectorBucketsEvent, EventArgs.Empty);
			}
		}
		
		private void FinishEffectCallback ()
		{
			ChangeState (State.Hidden);
			SafeSendEvent<EventArgs> (FinishedExplainingCollectorBucketsEvent, EventArgs.Empty);
		}
		
		protected bool ChangeState (State state_)
		{
			// An unchanged state returns false with no side effects, so repeated hide events do
			// nothing.
			if (m_State == state_)
				return false;
			
			m_State = state_;
			
			switch (m_State) {
			case State.Hidden:
				NGUITools.SetActive (m_Widget.gameObject, false);
				break;
				
			case State.Showing:
				StopAllCoroutines ();
				m_Widget.gameObject.SetActive (true);
				
				// fade in
				m_Widget.alpha = 0;
				TweenAlpha.Begin (m_Widget.gameObject, fadeInDuration, 1f);
				
				PresentationEffect.TriggerAll (this.gameObject, "Intro");
				
				UpdateStatesCarrotPositions();
				
				// This pause is sent from the state change itself; only the resume button sends
				// the matching resume.
				SafeSendBasePauseEvent ();
				break;
			}
			
			return true;
		}
		
		private void UpdateStatesCarrotPositions()
		{
			switch(m_State)
			{
				case State.Showing:
					for(var i = 0; i < m_CollectorBucketCarrotPairs.Length; i++)
					{
						UpdateCarrotPosition(i);
					}
				break;
			}
		}
		
		private void UpdateCarrotPosition(int index_)
		{
			// The screen y is capped at 1, so a bucket whose point lands at y 1.4 puts its carrot
			// at y 1.
			var p = Helpers.WorldToNguiScreenPoint (m_CollectorBucketCarrotPairs[index_].collectorBucket.transform.position);
			var highest = 1f;
			
			if(p.y > highest) {
				p = new Vector3(p.x, highest, p.z);
			}
			
			m_CollectorBucketCarrotPairs[index_].carrot.transform.position = p;
		}
		
		/// <summary>
		/// Carrots move only while showing, so they track buckets that move on screen.
		/// </summary>
		protected void Update()
		{
			UpdateStatesCarrotPositions();
		}
	}
}
