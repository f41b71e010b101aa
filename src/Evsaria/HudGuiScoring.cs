/*
 * Drives the in-game scoring HUD: a formatted score label, a multiplier label whose color,
 * particles and size follow the multiplier's state, and a star meter bar. Static events from the
 * scoring system, game, level and tutorial screens are subscribed in OnEnable. Each handler reads
 * the current totals from Game.instance.scoringSystem, and event arguments supply only popup
 * positions, amounts and star numbers. Two state machines, one for HUD visibility and one for
 * multiplier mode, run their side effects only when the state actually changes. Pooled prefabs
 * supply the floating points, free-ball and bonus popups.
 */
using UnityEngine;
using System;
using System.Text;
using Lanviria;

namespace Evsaria {
	public class HudGuiScoring : MonoBehaviour {

		#region MultiplierState enum
		/// <summary>
		/// Alive, Suspended and Decay are the modes in which the label is shown, resized every
		/// frame and able to flash on tier hits, while Idle hides it; None is the default value, so
		/// the first change made in Start always applies.
		/// </summary>
		public enum MultiplierState {
			None,
			Idle,
			Alive,
			Decay,
			Suspended
		}
		#endregion

		#region State enum
		/// <summary>
		/// None is the default value, so Start's switch to Hidden always runs its side effects;
		/// ShowingOnlyScore keeps just the score label visible under the top anchor.
		/// </summary>
		public enum State {
			None,
			Hidden,
			Showing,
			ShowingOnlyScore
		}
		#endregion

		#region private members
		private State m_State;
		private MultiplierState m_MultiplierState;
		/// <summary>
		/// Reused builders let score and multiplier text be rebuilt without a new builder per
		/// update; the capacities are only initial sizes, and the builders grow when needed.
		/// </summary>
		private StringBuilder m_ScoreStringBuilder = new StringBuilder(15);
		private StringBuilder m_MultiplierStringBuilder = new StringBuilder(7);
		#endregion

		#region inspector members
		[SerializeField]
		private UIAnchor m_TopAnchor;
		[SerializeField]
		private UIAnchor m_BonusAnchor;
		[SerializeField]
		private UILabel m_ScoreLabel;

		[SerializeField]
		private GameObject m_MultiplierAnimOrigin;
		[SerializeField]
		private UILabel m_MultiplierLabel;
		/// <summary>
		/// Scale of the multiplier label at multiplier 0; the scale grows linearly to
		/// m_MultiplierScaleMax at m_MultiplierScoreForMaxScale and stays there above it.
		/// </summary>
		[SerializeField]
		private float m_MultiplierScaleMin;
		[SerializeField]
		private float m_MultiplierScaleMax = 1.2f;
		[SerializeField]
		private int m_MultiplierScoreForMaxScale = 100;
		/// <summary>
		/// Every multiplier that is a multiple of this value triggers the tier-hit effect, e.g. 10,
		/// 20 and 30 with the default of 10.
		/// </summary>
		[SerializeField]
		private int m_MultiplierScoreTier = 10;
		/// <summary>
		/// Computed once in Start as max minus min scale; Update depends on it, and Unity runs
		/// Start before the first Update.
		/// </summary>
		private float m_MultiplierScaleDelta;

		[SerializeField]
		private Color m_MultiplierAliveColor;
		[SerializeField]
		private ParticleSystem m_MultiplierAliveStartPfx;
		[SerializeField]
		private PresentationEffect m_MultiplierTierHitPresFx;
		[SerializeField]
		private Color m_MultiplierSuspendedColor;
		[SerializeField]
		private ParticleSystem m_MultiplierSuspendedPfx;
		[SerializeField]
		private Color m_MultiplierDecayColor;
		[SerializeField]
		private ParticleSystem m_MultiplierDecayStartPfx;
		[SerializeField]
		private ParticleSystem m_MultiplierDecayContinuousPfx;

		/// <summary>
		/// One entry per meter star; ResetMeter pairs entry i with starThresholds[i], so this array
		/// must have no more entries than the level's threshold list.
		/// </summary>
		[SerializeField]
		private HudGuiScoringMeterStar[] m_MeterStars;
		[SerializeField]
		private UISprite m_MeterBarSprite;
		[SerializeField]
		private UISprite m_MeterBarBackgroundSprite;

		/// <summary>
		/// When true and the score is still below the first threshold, UpdateMeterBar fills the bar
		/// up to the first threshold instead of the actual score; ResetMeter clears it.
		/// </summary>
		private bool m_Is1StarOverride;

		[SerializeField]
		private UnityEngine.GameObject m_PrefabHudGuiEffectPoints;
		[SerializeField]
		private UnityEngine.GameObject m_PrefabHudGuiEffectFreeBall;
		[SerializeField]
		private UnityEngine.GameObject m_PrefabHudGuiEffectRequirementGreenPin;
		[SerializeField]
		private UnityEngine.GameObject m_PrefabHudGuiEffectAllPinsCollectedBonus;
		[SerializeField]
		private UnityEngine.GameObject m_PrefabHudGuiEffectGoalPinsCollectedBonus;
		#endregion

		#region public properties
		public UILabel scoreLabel {
			get { return m_ScoreLabel; }
		}
		#endregion

		#region MonoBehaviour functions
		/// <summary>
		/// Each subscription here is removed in OnDisable, so the two lists must stay in step.
		/// Board showing and tutorial-finished events show the HUD, tutorial-started and game-over
		/// events hide it, and game-over start keeps only the score.
		/// </summary>
		private void OnEnable() {
			ScoringSystem.IncrementScoreEvent += HandleIncrementScoreEvent;
			ScoringSystem.ResetScoreEvent += HandleResetScoreEvent;
			ScoringSystem.MultiplierIdleEvent += HandleMultiplierIdleEvent;
			ScoringSystem.MultiplierAliveEvent += HandleMultiplierAliveEvent;
			ScoringSystem.MultiplierDecayEvent += HandleMultiplierDecayEvent;
			ScoringSystem.MultiplierSuspendedEvent += HandleMultiplierSuspendedEvent;
			ScoringSystem.MultiplierIncrementedEvent += HandleMultiplierIncrementedEvent;
			ScoringSystem.StarScoreThresholdReachedEvent += HandleStarScoreThresholdReachedEvent;
			ScoringSystem.GoalPinsCollectedBonusEvent += HandleGoalPinsCollectedBonusEvent;
			ScoringSystem.AllPinsCollectedBonusEvent += HandleAllPinsCollectedBonusEvent;
			Game.ShowingBoardEvent += HandleShowEvent;
			Game.ShowingGameOverStartedEvent += HandleHideAllButScoreEvent;
			Game.ShowingGameOverEvent += HandleHideEvent;
			Game.FreeBallEvent += HandleFreeBallEvent;
			Level.PinDistributionFinishedEvent += HandleResetMeterEvent;
			HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent += HandleHideEvent;
			HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent += HandleShowEvent;
			HudGuiFtueThrusterMeter.StartedExplainingThrusterMeterEvent += HandleHideEvent;
			HudGuiFtueThrusterMeter.FinishedExplainingThrusterMeterEvent += HandleShowEvent;
			HudGuiGameOver.ShowingFailureEvent += HandleHideEvent;
		}

		private void OnDisable() {
			ScoringSystem.IncrementScoreEvent -= HandleIncrementScoreEvent;
			ScoringSystem.ResetScoreEvent -= HandleResetScoreEvent;
			ScoringSystem.MultiplierIdleEvent -= HandleMultiplierIdleEvent;
			ScoringSystem.MultiplierAliveEvent -= HandleMultiplierAliveEvent;
			ScoringSystem.MultiplierDecayEvent -= HandleMultiplierDecayEvent;
			ScoringSystem.MultiplierSuspendedEvent -= HandleMultiplierSuspendedEvent;
			ScoringSystem.MultiplierIncrementedEvent -= HandleMultiplierIncrementedEvent;
			ScoringSystem.StarScoreThresholdReachedEvent -= HandleStarScoreThresholdReachedEvent;
			ScoringSystem.GoalPinsCollectedBonusEvent -= HandleGoalPinsCollectedBonusEvent;
			ScoringSystem.AllPinsCollectedBonusEvent -= HandleAllPinsCollectedBonusEvent;
			Game.ShowingBoardEvent -= HandleShowEvent;
			Game.ShowingGameOverStartedEvent -= HandleHideAllButScoreEvent;
			Game.ShowingGameOverEvent -= HandleHideEvent;
			Game.FreeBallEvent -= HandleFreeBallEvent;
			Level.PinDistributionFinishedEvent -= HandleResetMeterEvent;
			HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent -= HandleHideEvent;
			HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent -= HandleShowEvent;
			HudGuiFtueThrusterMeter.StartedExplainingThrusterMeterEvent -= HandleHideEvent;
			HudGuiFtueThrusterMeter.FinishedExplainingThrusterMeterEvent -= HandleShowEvent;
			HudGuiGameOver.ShowingFailureEvent -= HandleHideEvent;
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// The score is refreshed first, then a points popup shows args_.i at args_.gob, and then
		/// the multiplier text and meter bar are updated; the popup is skipped if Create returns
		/// null.
		/// </summary>
		private void HandleIncrementScoreEvent(EventArgsGobInt args_) {
			SetScore(Game.instance.scoringSystem.score);
			HudGuiEffectPoints pointsEffect = HudGuiEffectPoints.Create(m_PrefabHudGuiEffectPoints, transform);
			if (pointsEffect != null) {
				pointsEffect.Trigger(args_.gob, args_.i.ToString());
			}
			SetMultiplier(Game.instance.scoringSystem.multiplier);

			UpdateMeterBar();
		}

		private void HandleMultiplierIdleEvent(System.EventArgs args_) {
			ChangeMultiplierState(MultiplierState.Idle);
		}

		private void HandleMultiplierAliveEvent(System.EventArgs args_) {
			ChangeMultiplierState(MultiplierState.Alive);
		}

		/// <summary>
		/// Unlike the other multiplier state handlers, Decay also refreshes the multiplier text
		/// before the state changes.
		/// </summary>
		private void HandleMultiplierDecayEvent(System.EventArgs args_) {
			SetMultiplier(Game.instance.scoringSystem.multiplier);
			ChangeMultiplierState(MultiplierState.Decay);
		}

		private void HandleMultiplierSuspendedEvent(System.EventArgs args_) {
			ChangeMultiplierState(MultiplierState.Suspended);
		}

		private void HandleMultiplierIncrementedEvent(System.EventArgs args_) {
			// The flash happens only while the multiplier is visible: with a tier of 10, reaching
			// 20 flashes and 21 does not, and nothing flashes in Idle.
			if (m_MultiplierState == MultiplierState.Alive ||
				m_MultiplierState == MultiplierState.Suspended ||
				m_MultiplierState == MultiplierState.Decay) {

				if (Game.instance.scoringSystem.multiplier % m_MultiplierScoreTier == 0) {
					m_MultiplierTierHitPresFx.Trigger();
				}
			}
		}

		private void HandleResetScoreEvent(System.EventArgs args_) {
			SetScore(Game.instance.scoringSystem.score);
			SetMultiplier(Game.instance.scoringSystem.multiplier);
			ResetMeter();
		}

		private void HandleHideAllButScoreEvent(System.EventArgs args_) {
			ChangeState(State.ShowingOnlyScore);
		}

		private void HandleStarScoreThresholdReachedEvent(EventArgsInt args_) {
			// args_.i is a 1-based star number, so star 1 maps to m_MeterStars[0]. The off sprite
			// is hidden at once, but the on sprite's Intro effect plays only while fully showing.
			// If the HUD is hidden, the next change to Showing sets both sprites from
			// numStarsEarned.
			m_MeterStars[args_.i - 1].starOffSprite.gameObject.SetActive(false);
			if (m_State == State.Showing) {
				PresentationEffect.TriggerAll(m_MeterStars[args_.i - 1].starOnSprite.gameObject, "Intro");
			}
		}

		private void HandleGoalPinsCollectedBonusEvent(EventArgsIntInt args_) {
			SetScore(Game.instance.scoringSystem.score);
			HudGuiEffectGoalPinsCollectedBonus goalPinsCollectedBonusEffect = HudGuiEffectGoalPinsCollectedBonus.Create(m_PrefabHudGuiEffectGoalPinsCollectedBonus, transform);
			if (goalPinsCollectedBonusEffect != null) {
				// The bonus popup sits at the bonus anchor and shows args_.i2 with thousands
				// separators, e.g. 12500 becomes "12,500".
				goalPinsCollectedBonusEffect.Trigger(m_BonusAnchor.transform.position, "All Green Bonus!", string.Format("{0:#,###0}", args_.i2));
			}
			UpdateMeterBar();
		}

		private void HandleAllPinsCollectedBonusEvent(EventArgsInt args_) {
			SetScore(Game.instance.scoringSystem.score);
			HudGuiEffectAllPinsCollectedBonus allPinsCollectedBonusEffect = HudGuiEffectAllPinsCollectedBonus.Create(m_PrefabHudGuiEffectAllPinsCollectedBonus, transform);
			if (allPinsCollectedBonusEffect != null) {
				allPinsCollectedBonusEffect.Trigger(m_BonusAnchor.transform.position, string.Format("{0:#,###0}", args_.i));
			}
			UpdateMeterBar();
		}

		private void HandleFreeBallEvent(EventArgsGob args_) {
			HudGuiEffectFreeBall freeBallEffect = HudGuiEffectFreeBall.Create(m_PrefabHudGuiEffectFreeBall, transform);
			if (freeBallEffect != null) {
				freeBallEffect.Trigger(args_.gob);
			}
		}

		private void HandleGoalRequirementEvent(EventArgsPinIntInt args_) {
		}

		private void HandleShowEvent(EventArgs args_) {
			ChangeState(State.Showing);
		}

		private void HandleHideEvent(EventArgs args_) {
			ChangeState(State.Hidden);
		}

		private void HandleResetMeterEvent(EventArgs args_) {
			ResetMeter();
		}
		#endregion

		#region private functions
		// Initial setup before any object performs any Start
		private void Awake() {
			// Warms the object pool for three of the popup prefabs so the handlers' Create calls
			// can reuse instances.
			ObjectPoolController.Preload(m_PrefabHudGuiEffectPoints);
			ObjectPoolController.Preload(m_PrefabHudGuiEffectFreeBall);
			ObjectPoolController.Preload(m_PrefabHudGuiEffectAllPinsCollectedBonus);
		}

		// Use this for initialization
		private void Start() {
			// Resets to Hidden and Idle, a blank multiplier label (multiplier 1) and a blank score
			// label (score 0), and places the stars for the current level.
			ChangeState(State.Hidden);
			ChangeMultiplierState(MultiplierState.Idle);
			SetMultiplier(1);
			m_MultiplierScaleDelta = m_MultiplierScaleMax - m_MultiplierScaleMin;
			SetScore(0);
			ResetMeter();
		}

		// Update is called once per frame
		private void Update() {
			// Example: with min 0.8 and max 1.2 the delta is 0.4, so multiplier 25 out of 100
			// gives 0.8 + 0.25 * 0.4 = 0.9.
			if (m_MultiplierState == MultiplierState.Alive ||
				m_MultiplierState == MultiplierState.Suspended ||
				m_MultiplierState == MultiplierState.Decay) {

				int multiplier = Game.instance.scoringSystem.multiplier;
				// Clamping stops the label from growing past max scale, so a multiplier of 150
				// with a cap of 100 still gives 1.2.
				if (multiplier > m_MultiplierScoreForMaxScale) {
					multiplier = m_MultiplierScoreForMaxScale;
				}
				float newMultiplierScale = m_MultiplierScaleMin + ((float)multiplier / (float)m_MultiplierScoreForMaxScale) * m_MultiplierScaleDelta;
				// The z scale comes from this component's own transform, not the label's.
				m_MultiplierLabel.transform.localScale = new UnityEngine.Vector3(newMultiplierScale, newMultiplierScale, transform.localScale.z);
			}
		}

		private bool ChangeState(State state_) {
			// Returns true only when the state changes, so repeated requests do nothing and
			// Showing does not re-sync the stars a second time.
			if (m_State != state_) {
				m_State = state_;
				switch (m_State) {
					case State.Hidden: {
						// Hidden deactivates only the anchor; the children keep their own active
						// flags, which is why the other two states set them explicitly.
						m_TopAnchor.gameObject.SetActive(false);
						break;
					}
					case State.Showing: {
						NGUITools.SetActiveSelf(m_TopAnchor.gameObject, true);
						NGUITools.SetActiveChildren(m_TopAnchor.gameObject, true);
						// Re-syncs the star sprites from the earned count, which covers thresholds
						// reached while hidden, when only the off sprite was switched off.
						SetMeterActiveStars(Game.instance.scoringSystem.numStarsEarned);
						break;
					}
					case State.ShowingOnlyScore: {
						// Children are switched off before the score label is switched on, so the
						// label ends active even if it is one of those children.
						NGUITools.SetActiveChildren(m_TopAnchor.gameObject, false);
						NGUITools.SetActiveSelf(m_TopAnchor.gameObject, true);
						NGUITools.SetActiveSelf(m_ScoreLabel.gameObject, true);
						break;
					}
				}
				return true;
			}
			return false;
		}

		private bool ChangeMultiplierState(MultiplierState multiplierState_) {
			// The previous state is kept so the start bursts depend on the transition: Alive
			// bursts only when coming from Idle or Decay, and Decay bursts only when coming from
			// Alive.
			MultiplierState previousMultiplierState = m_MultiplierState;
			if (m_MultiplierState != multiplierState_) {
				m_MultiplierState = multiplierState_;
				switch (m_MultiplierState) {
				case MultiplierState.Idle:
					m_MultiplierAnimOrigin.gameObject.SetActive(false);
					// The continuous decay particles are stopped in every state except Decay.
					m_MultiplierDecayContinuousPfx.Stop();
					break;
				case MultiplierState.Alive:
					m_MultiplierLabel.color = m_MultiplierAliveColor;
					m_MultiplierAnimOrigin.gameObject.SetActive(true);
					if (previousMultiplierState == MultiplierState.Idle ||
						previousMultiplierState == MultiplierState.Decay) {

						m_MultiplierAliveStartPfx.Play();
					}
					m_MultiplierDecayContinuousPfx.Stop();
					break;
				case MultiplierState.Decay:
					m_MultiplierLabel.color = m_MultiplierDecayColor;
					m_MultiplierAnimOrigin.gameObject.SetActive(true);
					if (previousMultiplierState == MultiplierState.Alive) {
						m_MultiplierDecayStartPfx.Play();
					}
					m_MultiplierDecayContinuousPfx.Play();
					break;
				case MultiplierState.Suspended:
					m_MultiplierLabel.color = m_MultiplierSuspendedColor;
					m_MultiplierAnimOrigin.gameObject.SetActive(true);
					m_MultiplierDecayContinuousPfx.Stop();
					break;
				}
				return true;
			}
			return false;
		}
		
		private void SetScore(int score_) {
			// Zero shows an empty label instead of "0". Other values get thousands separators,
			// e.g. 1234567 becomes "1,234,567" and 42 stays "42".
			if (score_ == 0) {
				m_ScoreLabel.text = string.Empty;
			}
			else {
				// * StringBuilder to avoid garbage generation *
				m_ScoreStringBuilder.Length = 0; // clear
				m_ScoreStringBuilder.AppendFormat("{0:#,###0}", score_);
				m_ScoreLabel.text = m_ScoreStringBuilder.ToString();
			}
		}

		private void SetMultiplier(int multiplier_) {
			// A multiplier of 1 blanks the label. Any other value, including 0, shows as "x" plus
			// the number, e.g. 15 becomes "x15" and 1200 becomes "x1,200".
			if (multiplier_ == 1) {
				// * clear the text
				m_MultiplierLabel.text = string.Empty;
			}
			else {
				// * StringBuilder to avoid garbage generation *
				m_MultiplierStringBuilder.Length = 0; // clear
				m_MultiplierStringBuilder.AppendFormat("x{0:#,###0}", multiplier_);
				m_MultiplierLabel.text = m_MultiplierStringBuilder.ToString();
			}
		}
		
		private void SetMeterActiveStars(int numActiveStars_) {
			// Stars with an index below the count turn on and the rest turn off, e.g. a count of 2
			// with three stars lights the first two; a count above the array length lights them
			// all.
			for (int i = 0; i < m_MeterStars.Length; ++i) {
				if (i < numActiveStars_) {
					m_MeterStars[i].starOffSprite.gameObject.SetActive(false);
					m_MeterStars[i].starOnSprite.gameObject.SetActive(true);
				}
				else {
					m_MeterStars[i].starOffSprite.gameObject.SetActive(true);
					m_MeterStars[i].starOnSprite.gameObject.SetActive(false);
				}
			}
		}

		private void UpdateMeterBar() {
			float barWidthPercent = 0f;
			// Bar width is the score divided by the last threshold, clamped to 0..1 and applied as
			// the x scale. Example with thresholds 1000, 2500 and 5000: score 1250 gives 0.25 and
			// score 6000 gives 1. With the override set, score 500 gives 1000 / 5000 = 0.2.
			float maxScore = Level.instance.scoringSpec.starThresholds[Level.instance.scoringSpec.starThresholds.Length - 1];
			if (m_Is1StarOverride && Game.instance.scoringSystem.score < Level.instance.scoringSpec.starThresholds[0]) {
				barWidthPercent = Mathf.Clamp01(Level.instance.scoringSpec.starThresholds[0] / maxScore);
			}
			else {
				barWidthPercent = Mathf.Clamp01(Game.instance.scoringSystem.score / maxScore);
			}
			m_MeterBarSprite.transform.localScale = new Vector3(barWidthPercent, 1f, 1f);
		}
		
		private void ResetMeter() {
			// Runs at Start, on score reset and when the level finishes distributing pins; it
			// empties the bar and moves every star to the off sprite.
			m_Is1StarOverride = false;
			// Update bar to reflect score
			m_MeterBarSprite.transform.localScale = new Vector3(0f, 1f, 1f);
			// Update placement of stars
			int i;
			// Each star sits at the left edge plus threshold / max times the background width.
			// Example: edge -150, width 300 and thresholds 1000, 2500 and 5000 place the stars at
			// -90, 0 and 150.
			float barWidth = m_MeterBarBackgroundSprite.width;
			float barLeftEdge = m_MeterBarBackgroundSprite.transform.localPosition.x;
			float maxScore = Level.instance.scoringSpec.starThresholds[Level.instance.scoringSpec.starThresholds.Length - 1];
			// If the last threshold is zero or below, the star positions and sprites stay as they
			// were, while the bar and override flag are still reset.
			if (maxScore > 0f) { // VALIDATION-- In case LevelScoringSpec not set up.
				float[] starPositions = new float[Level.instance.scoringSpec.starThresholds.Length];
				for (i = 0; i < starPositions.Length; ++i) {
					starPositions[i] = barLeftEdge + (Level.instance.scoringSpec.starThresholds[i] / maxScore) * barWidth;
				}
				for (i = 0; i < m_MeterStars.Length; ++i) {
					m_MeterStars[i].transform.localPosition = new Vector3(starPositions[i], m_MeterStars[i].transform.localPosition.y, m_MeterStars[i].transform.localPosition.z);
					m_MeterStars[i].starOffSprite.gameObject.SetActive(true);
					m_MeterStars[i].starOnSprite.gameObject.SetActive(false);
				}
			}
		}
		#endregion
	}
}
