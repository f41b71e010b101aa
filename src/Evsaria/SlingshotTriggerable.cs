using UnityEngine;
using Vectrosity;
using Evsaria;

namespace Evsaria {
	public class SlingshotTriggerable : Slingshot {
		//------------
		//Game Data
		//------------
		public enum State {
			None = 0,
			OffBelow,
			OffAbove,
			Deployed,
			CountingDown
		}
		private State m_State;

		[SerializeField]
		private bool m_WireVisualsOn;
		[SerializeField]
		private float m_TriggeredDuration = 3f;
		private float m_TriggeredTimer = -1f;

		//Slightly reduce the accuracy of which we detect if the Ball is "below" the Slingshot, so as not to deal with additional edge cases of the Ball scooting underneath it while undeployed.
		private float m_VerticalTriggerFudge = 0.5f;

		[SerializeField]
		private float m_MinBlinkAnimRate = 0.3f;
		[SerializeField]
		private float m_MaxBlinkAnimRate = 5f;

		//------------
		//Methods
		//------------
		protected override void OnEnable() {
			base.OnEnable();
		}

		protected override void Start() {
			base.Start();
			ChangeState(State.OffBelow);
		}

		protected override void Update() {
			base.Update();

			bool isBallInRange = m_BallInRangeRefCount > 0;

			switch (m_State) {
			case State.OffBelow:
				//Check if the ball moved above the slingshot; make it active
				if (Game.instance.ball != null && !IsBallBelow()) {
					ChangeState(State.Deployed);
				}
				break;
			case State.OffAbove:
				//Check if the ball moved below the slingshot; turn off
				if (Game.instance.ball != null && IsBallBelow() && gameObject.layer == LayerMask.NameToLayer("Slingshot")) {
					ChangeState(State.OffBelow);
				}
				break;
			case State.Deployed:
				if (isBallInRange || m_IsPlayerControlled) {
					ChangeState(State.CountingDown);
				}
				else {
					//Want to make sure our ball hasn't entered the Slingshot between the ball's last entry frame and here, and ALSO we've scrolled past it, so go back to OffBelow.
					if (Game.instance.ball != null && IsBallBelow()) {
						ChangeState(State.OffBelow);
					}
				}
				break;
			case State.CountingDown:
				//Check ball position
				if (!isBallInRange && !m_IsPlayerControlled && gameObject.layer == LayerMask.NameToLayer("Slingshot")) {
					ChangeState(State.Deployed);
				}
				else {
					//Turn off our wire rendering if necessary
					m_WireLine.active = m_WireVisualsOn;

					//Set animation
					m_TriggeredTimer -= Time.deltaTime;
					if (m_TriggeredTimer <= 0f) {
						//Turn ourselves off and bug out
						ChangeState(State.OffBelow);

						//If we have a ball, release it
						if (m_Ball) {
							ReleaseBall();
						}
					}
					else {
						//Check for closing doom
						//normalized goes from [0 to 1]
						float normalizedDeployTime = 1f-(m_TriggeredTimer/m_TriggeredDuration);
						float ultraNormalizedTime = normalizedDeployTime*normalizedDeployTime;
						float setAnimSpeed = ultraNormalizedTime*(m_MaxBlinkAnimRate-m_MinBlinkAnimRate) + m_MinBlinkAnimRate;
						animation[animation.clip.name].speed = setAnimSpeed;
					}
				}
				break;
			}
		}

		//------------
		//Internal Methods
		//------------
		protected override void LaunchBall(Vector2 velocity2D_) {
			base.LaunchBall(velocity2D_);

			// The launched ball is above: stay off until it has dropped below again.
			ChangeState(State.OffAbove);
		}

		protected override void GameReset() {
			base.GameReset();
		}

		private bool ChangeState(State state_) {
			if (m_State != state_) {
				m_State = state_;
				switch (m_State) {
				case State.OffBelow:
					animation.Stop();
					EnableChainColliders(false);
					m_WireLine.active = false;
					m_WireShadowGob.SetActive(false);
					break;
				case State.OffAbove:
					animation.Stop();
					EnableChainColliders(false);
					m_WireLine.active = false;
					m_WireShadowGob.SetActive(false);
					break;
				case State.Deployed:
					m_TriggeredTimer = m_TriggeredDuration;
					animation.Stop();
					m_WireLine.active = true;
					m_WireShadowGob.SetActive(true);
					EnableChainColliders(true);
					break;
				case State.CountingDown:
					EnableChainColliders(true);
					animation.Play();
					break;
				}
				return true;
			}
			return false;
		}

		private void EnableChainColliders(bool enable_) {
			m_MidLeftChainCollider.enabled = enable_;
			m_CenterChainCollider.enabled = enable_;
			m_MidRightChainCollider.enabled = enable_;
		}

		private bool IsBallBelow() {
			if (Game.instance.ball == null) {
				// With no ball, it counts as below, so the launcher stays off.
				return true;
			}
			else if (Game.instance.ball.transform.position.y < Mathf.Min(m_LeftAnchorCollider.transform.position.y,m_RightAnchorCollider.transform.position.y)+m_VerticalTriggerFudge) {
				return true;
			}
			return false;
		}
	}
}
