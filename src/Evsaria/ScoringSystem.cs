/*
 * Tracks the score, a combo multiplier and the stars earned during a board, driven by static
 * events from pins, collector buckets, the collect-pins goal, ball death and game reset. Every pin
 * score is multiplied by the current multiplier, which then grows by one and starts an alive
 * countdown. When that countdown expires, a small state machine decays the multiplier in steps
 * back to idle, pausing while the board timer is paused. Collector bucket points are kept apart
 * and only added in TallyFinalScores, which gives the final total and star count.
 */
using System;
using System.Linq;

using UnityEngine;

using Lanviria;


namespace Evsaria {
	public class ScoringSystem : MonoBehaviour {
		//--------------------------------------------------------------------------------
		// delegates
		public delegate void ScoringSystemEventHandler<T>(T args_);

		//--------------------------------------------------------------------------------
		// enums
		public enum State {
			/// <summary>
			/// Starting state until Start runs GameReset; Update does nothing in it, as in Idle.
			/// </summary>
			None,
			Idle,
			Alive,
			Decay,
			/// <summary>
			/// Entered from Alive or Decay while the board timer is paused; m_PrevState records
			/// which one to return to.
			/// </summary>
			Suspended
		}

		//--------------------------------------------------------------------------------
		// members
		private State m_State = State.None;
		/// <summary>
		/// Read only when leaving Suspended and when entering Decay, to tell a resume from a fresh
		/// decay.
		/// </summary>
		private State m_PrevState = State.None;

		private int m_Score = 0;
		/// <summary>
		/// Pin points at the multiplier each was scored with; unlike m_Score it leaves out the
		/// all-pins bonus.
		/// </summary>
		private int m_FinalPinScore = 0;
		/// <summary>
		/// Holds only the most recent bucket's unmultiplied score, not a sum.
		/// </summary>
		private int m_BaseCollectorBucketScore = 0;
		private int m_FinalCollectorBucketScore = 0;
		private int m_FinalTotalScore = 0;
		/// <summary>
		/// Starts at 1 and is applied before it is raised, so the first pin of a combo scores at
		/// x1.
		/// </summary>
		private int m_Multiplier = 1;

		private float m_AliveTimer = 0f;
		private float m_DecayTimer = 0f;

		private int m_NumStarsEarned = 0;
		
		//--------------------------------------------------------------------------------
		// tuning values
		private float m_AliveDuration = 3f;		// seconds

		private float m_DecayDuration = 0.75f;	// seconds

		/// <summary>
		/// Each decay step keeps this fraction of the multiplier, truncated to an integer.
		/// </summary>
		private float m_DecayScalar = 0.75f;

		private int m_CollectAllBonus = 25000;


		//--------------------------------------------------------------------------------
		// properties
		public int score { get { return m_Score; } }
		public int multiplier { get { return m_Multiplier; } }
		public float multiplierAliveDuration { get { return m_AliveDuration; } }
		public float multiplierAliveTimer { get { return m_AliveTimer;} }
		public int finalPinScore { get { return m_FinalPinScore; } }
		public int baseCollectorBucketScore { get { return m_BaseCollectorBucketScore; } }
		public int finalCollectorBucketScore { get { return m_FinalCollectorBucketScore; } }
		public int finalTotalScore { get { return m_FinalTotalScore; } }
		public int numStarsEarned { get { return m_NumStarsEarned; } }
		public int collectAllBonus { get { return m_CollectAllBonus; } }

		public static event ScoringSystemEventHandler<EventArgsGobInt> IncrementScoreEvent;
		public static event ScoringSystemEventHandler<EventArgs> ResetScoreEvent;
		public static event ScoringSystemEventHandler<EventArgs> MultiplierIdleEvent;
		public static event ScoringSystemEventHandler<EventArgs> MultiplierAliveEvent;
		public static event ScoringSystemEventHandler<EventArgs> MultiplierDecayEvent;
		public static event ScoringSystemEventHandler<EventArgs> MultiplierSuspendedEvent;
		public static event ScoringSystemEventHandler<EventArgs> MultiplierIncrementedEvent;
		public static event ScoringSystemEventHandler<EventArgsInt> StarScoreThresholdReachedEvent;
		public static event ScoringSystemEventHandler<EventArgsIntInt> GoalPinsCollectedBonusEvent;
		public static event ScoringSystemEventHandler<EventArgsInt> AllPinsCollectedBonusEvent;


		//--------------------------------------------------------------------------------
		// SafeSendEvent
		//
		// event sender function that first ensures there is a valid subscriber to the
		// event before sending; allows to write single line functions to send events instead
		// of having to always wrap in if non-null blocks
		//--------------------------------------------------------------------------------
		protected void SafeSendEvent<T>(ScoringSystemEventHandler<T> event_, T args_) {
			if (event_ != null) {
				event_(args_);
			}
		}


		//--------------------------------------------------------------------------------
		// Create
		//
		// factory function used to construct the scoring system component on the given
		// parent game object
		//--------------------------------------------------------------------------------
		public static ScoringSystem Create(GameObject parentGob_) {
			// On an active object, adding the component runs its OnEnable, which subscribes the
			// handlers; Start later resets the score.
			return parentGob_.AddComponent<ScoringSystem>();
		}



		//--------------------------------------------------------------------------------
		// Unity methods

		void OnEnable() {
			Game.ResetEvent += HandleGameResetEvent;
			Pin.PinCollectEvent += HandlePinCollectEvent;
			Pin.PinShellHitEvent += HandlePinShellHitEvent;
			CollectorBucket.CollectorBucketScoredEvent += HandleCollectorBucketScoredEvent;
			GoalCollectPins.CollectPinsGoalMetEvent += HandleCollectPinsGoalMetEvent;
			Ball.DeathEvent += HandleBallDeathEvent;
		}


		//--------------------------------------------------------------------------------
		void OnDisable() {
			Game.ResetEvent -= HandleGameResetEvent;
			Pin.PinCollectEvent -= HandlePinCollectEvent;
			Pin.PinShellHitEvent -= HandlePinShellHitEvent;
			CollectorBucket.CollectorBucketScoredEvent -= HandleCollectorBucketScoredEvent;
			GoalCollectPins.CollectPinsGoalMetEvent -= HandleCollectPinsGoalMetEvent;
			Ball.DeathEvent -= HandleBallDeathEvent;
		}


		//--------------------------------------------------------------------------------
		private void HandleGameResetEvent(EventArgs args_) {
			GameReset();
		}


		//--------------------------------------------------------------------------------
		private void HandlePinCollectEvent(EventArgsPin args_) {
			IncrementPinScore(args_.pin.score, args_.pin.gameObject);
		}


		//--------------------------------------------------------------------------------
		private void HandlePinShellHitEvent(EventArgsPin args_) {
			// A shell hit scores a truncated share of the pin's value, e.g. 100 at a shell
			// multiplier of 0.5 gives 50, before the combo multiplier applies.
			IncrementPinScore((int)((float)args_.pin.score * args_.pin.pinShellSpec.basePinScoreMultipler), args_.pin.gameObject);
		}


		//--------------------------------------------------------------------------------
		private void HandleCollectorBucketScoredEvent(EventArgsBallCollectorBucket args_) {
			IncrementCollectorBucketScore(args_.collectorBucket.score, args_.collectorBucket.gameObject);
		}


		//--------------------------------------------------------------------------------
		private void HandleCollectPinsGoalMetEvent(EventArgsInt args_) {
			// Only the goal style All grants the flat bonus; other goal styles are ignored here.
			if (args_.i == (int)GoalCollectPins.GoalPinStyle.All) {
				AllPinsCollectedBonus();
			}
		}


		//--------------------------------------------------------------------------------
		private void HandleBallDeathEvent(EventArgsBall args_) {
			// Losing a ball ends the combo at once, without the decay steps.
			ResetMultiplier();
		}
		

		//--------------------------------------------------------------------------------
		// Update is called once per frame
		void Update() {
			// While the game is over, the state and timers are frozen; Idle and None have no
			// per-frame work.
			if (Game.instance.isGameOver == false) {
				switch (m_State) {
					case State.Alive:
						// suspend if necessary
						if (Game.instance.isBoardTimerPaused == true) { ChangeState(State.Suspended); }

						else if (m_AliveTimer > 0f) {
							m_AliveTimer -= Time.deltaTime;

							// timer expired, decay the multiplier
							if (m_AliveTimer <= 0f) {
								new PoolableReference<AudioObject>(AudioController.Play(Game.instance.sfxScoringMultiplierReset));

								ChangeState(State.Decay);
							} // else nothing to do here... still in the alive state, just counting down to the decay phase
						}
						break;

					case State.Decay:
						// suspend if necessary
						if (Game.instance.isBoardTimerPaused == true) { ChangeState(State.Suspended); }

						// handle counters/timer
						else {
							m_DecayTimer -= Time.deltaTime;
							if (m_DecayTimer <= 0f) {
								DecayMultiplier();

								// done decaying -- increment decay timer and stay in decay
								// so the multiplier keeps ticking down until it reaches idle
								m_DecayTimer += m_DecayDuration;
							}
						}
						break;

					case State.Suspended:
						// Returning through ChangeState makes m_PrevState Suspended, which is how
						// a resumed Decay skips its immediate step; Alive keeps its remaining
						// countdown.
						if (Game.instance.isBoardTimerPaused == false) { ChangeState(m_PrevState); }
						break;
				}
			}
		}


		//--------------------------------------------------------------------------------
		private void IncrementPinScore(int score_, GameObject trackingGob_) {
			// Uses the multiplier before IncrementScore raises it, so both totals get the same
			// amount.
			m_FinalPinScore += (score_ * m_Multiplier);
			IncrementScore(score_, trackingGob_);
		}


		//--------------------------------------------------------------------------------
		private void IncrementCollectorBucketScore(int score_, GameObject trackingGob_) {
			// Bucket points do not touch m_Score, the multiplier, its state or the star
			// thresholds.
			m_BaseCollectorBucketScore = score_;

			m_FinalCollectorBucketScore += m_BaseCollectorBucketScore * m_Multiplier;
		}


		//--------------------------------------------------------------------------------
		private void IncrementScore(int score_, GameObject trackingGob_) {
			int oldScore = m_Score;
			// E.g. multiplier 3 and a 100-point pin add 300, after which the multiplier is 4 and
			// the alive countdown restarts at 3 s.
			int multipliedAmount = score_ * m_Multiplier;

			m_Score += multipliedAmount;
			// If already Alive, ChangeState returns false and raises no event, but the timer below
			// is still refilled.
			ChangeState(State.Alive);
			m_AliveTimer = m_AliveDuration;
			IncrementMultiplier(1);

			SafeSendEvent(IncrementScoreEvent, new EventArgsGobInt(trackingGob_, multipliedAmount));

			// check old / new score differences
			ThresholdCheck(oldScore);
		}


		//--------------------------------------------------------------------------------
		// AllPinsCollectedBonus
		private void AllPinsCollectedBonus() {
			int oldScore = m_Score;

			// A flat bonus, not multiplied, that leaves the multiplier and its timers unchanged.
			m_Score += m_CollectAllBonus;

			SafeSendEvent(AllPinsCollectedBonusEvent, new EventArgsInt(m_CollectAllBonus));

			// check old / new score differences
			ThresholdCheck(oldScore);
		}
		

		//--------------------------------------------------------------------------------
		// helper function to break out logic to iterate against old / new score check points
		private void ThresholdCheck(int oldScore_) {
			for (int ii = 0; ii < Level.instance.scoringSpec.starThresholds.Length; ii++) {
				// One jump can cross several thresholds: with thresholds 1000, 2000 and 3000,
				// going from 900 to 2100 raises the event with 1 and then 2, leaving two stars
				// earned.
				if ((oldScore_ < Level.instance.scoringSpec.starThresholds[ii]) && (m_Score >= Level.instance.scoringSpec.starThresholds[ii])) {
					m_NumStarsEarned = ii + 1;

					SafeSendEvent(StarScoreThresholdReachedEvent, new EventArgsInt(m_NumStarsEarned));
				}
			}
		}


		//--------------------------------------------------------------------------------
		public int GetNumStarsForScore(int score_) { 
			int numStarsEarned = 0;

			for (int ii = 0; ii < Level.instance.scoringSpec.starThresholds.Length; ii++) {
				// Counts each threshold met on its own, so the result does not depend on the
				// thresholds being in order.
				if (score_ >= Level.instance.scoringSpec.starThresholds[ii]) { 
					numStarsEarned++;
				}
			}

			return numStarsEarned;
		}


		//--------------------------------------------------------------------------------
		public void IncrementMultiplier(int multiplier_) {
			m_Multiplier += multiplier_;

			SafeSendEvent(MultiplierIncrementedEvent, EventArgs.Empty);
		}


		//--------------------------------------------------------------------------------
		private void DecayMultiplier() {
			// Truncation makes the steps coarse: 5 becomes 3, then 2, then 1, at which point the
			// state turns Idle.
			m_Multiplier = (int)((float)m_Multiplier * m_DecayScalar);

			SafeSendEvent(MultiplierDecayEvent, EventArgs.Empty);

			if (m_Multiplier <= 1) {
				ChangeState(State.Idle);
			}
		}


		//--------------------------------------------------------------------------------
		// ResetMultiplier()
		//
		// use to reset from things like a hazard pin hit
		public void ResetMultiplier() {
			m_Multiplier = 1;
			ChangeState(State.Idle);
		}


		//--------------------------------------------------------------------------------
		private void GameReset() {
			// Timers are not cleared; the move to Idle makes Update ignore them until the next pin
			// score.
			m_Score = 0;
			m_FinalPinScore = 0;
			m_BaseCollectorBucketScore = 0;
			m_FinalCollectorBucketScore = 0;
			m_FinalTotalScore = 0;
			m_Multiplier = 1;

			m_NumStarsEarned = 0;

			// From None, as on the first Start, this raises MultiplierIdleEvent; if already Idle,
			// no idle event is sent.
			ChangeState(State.Idle);

			SafeSendEvent(ResetScoreEvent, EventArgs.Empty);
		}
		

		//--------------------------------------------------------------------------------
		public void TallyFinalScores() {
			// Bucket points first enter the score here, so the star count can exceed the one
			// reached in play, and no threshold event is raised for it.
			m_FinalTotalScore = m_Score + m_FinalCollectorBucketScore;
			m_NumStarsEarned = GetNumStarsForScore(m_FinalTotalScore);
		}


		//--------------------------------------------------------------------------------
		// Start() executes just before the first call to Update(), happens after the Awake() calls on all object though so
		// we can reliably use it to setup references to other game objects that need construction first
		void Start() {
			// Gives an initial Idle state and raises ResetScoreEvent before the first Update.
			GameReset();
		}


		//--------------------------------------------------------------------------------
		private bool ChangeState(State state_) {
			// Setting the current state again does nothing and returns false, so no event repeats.
			if (m_State != state_) {
				m_PrevState = m_State;
				m_State = state_;

				// handle state changes
				switch (m_State) {
					case State.Idle: SafeSendEvent(MultiplierIdleEvent, EventArgs.Empty); break;

					case State.Alive: SafeSendEvent(MultiplierAliveEvent, EventArgs.Empty); break;

					case State.Decay:
						// Entering Decay from Alive drops the multiplier at once, then waits
						// m_DecayDuration before each further step; resuming from Suspended keeps
						// the step's remaining time.
						if (m_PrevState != State.Suspended) {
							DecayMultiplier();
							m_DecayTimer = m_DecayDuration;
						}
						break;

					case State.Suspended: SafeSendEvent(MultiplierSuspendedEvent, EventArgs.Empty); break;
				}

				return true;
			}
			
			return false;
		}
	}
}
