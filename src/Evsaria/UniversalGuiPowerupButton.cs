/*
 * Drives one in-game powerup button. It is given a PowerupSpec, shows that spec's icon, and on
 * click raises the static ButtonClickedEvent carrying the spec's powerup style as an int. Because
 * the game and ball modifier events are static, every button hears them. Each button disables
 * itself while a modifier of its own style runs, and every button re-enables on a game reset or a
 * ball spawn request.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria {
	public class UniversalGuiPowerupButton : MonoBehaviour {
		public delegate void UniversalGuiPowerupButtonEventHandler<T>(T args_);

		[SerializeField] private UIButton m_Button;
		[SerializeField] private UISprite m_PowerupIcon;
		
		[SerializeField] private UISprite m_BadgeIcon;
		[SerializeField] private UILabel m_BadgeLabel;
		
		[SerializeField] private UISprite m_AddMoreIcon;

		public static event UniversalGuiPowerupButtonEventHandler<EventArgsInt> ButtonClickedEvent;

		private PowerupSpec m_PowerupSpec;
		
		public PowerupSpec powerupSpec { get { return m_PowerupSpec; }}

		/// <summary>
		/// A delegate with no subscribers is null, so the check avoids a NullReferenceException.
		/// </summary>
		protected void SafeSendEvent<T>(UniversalGuiPowerupButtonEventHandler<T> event_, T args_) {
			if (event_ != null) {
				event_(args_);
			}
		}

		protected virtual void OnEnable() {
			Game.ResetEvent += HandleResetEnabledEvent;
			Game.RequestingSpawnBallEvent += HandleResetEnabledEvent;
			BallModifier.TriggeredEvent += HandleBallModifierTriggeredEvent;
			BallModifier.FinishedEvent += HandleBallModifierFinishedEvent;
		}
		
		protected virtual void OnDisable() {
			Game.ResetEvent -= HandleResetEnabledEvent;
			Game.RequestingSpawnBallEvent -= HandleResetEnabledEvent;
			BallModifier.TriggeredEvent -= HandleBallModifierTriggeredEvent;
			BallModifier.FinishedEvent -= HandleBallModifierFinishedEvent;
		}
		
		private void HandleResetEnabledEvent(System.EventArgs args_) {
	        m_Button.isEnabled = true;
		}

		private void HandleBallModifierTriggeredEvent(EventArgsBallModifier args_) {
			if ((m_PowerupSpec != null) && (args_.ballModifier.style == m_PowerupSpec.ballModifierStyle)) {
				m_Button.isEnabled = false;
			}
		}
		
	    private void HandleBallModifierFinishedEvent(EventArgsBallModifier args_) {
			if ((m_PowerupSpec != null) && (args_.ballModifier.style == m_PowerupSpec.ballModifierStyle)) {
				m_Button.isEnabled = true;
			}
		}
		
		// Called by notification in the ButtonMessage script on our button.
		private void OnButtonClick(GameObject gob_) {
			// Clicks before InitializeWithPowerupSpec raise nothing.
			if (m_PowerupSpec != null) {
				SafeSendEvent(ButtonClickedEvent, new EventArgsInt((int)m_PowerupSpec.powerupStyle));
			}
		}
		
		/// <summary>
		/// The spec must not be null, since its sprite name is read at once.
		/// </summary>
		public void InitializeWithPowerupSpec(PowerupSpec spec_) {
			m_PowerupSpec = spec_;
		
			m_PowerupIcon.spriteName = m_PowerupSpec.spriteName;
		}
		
		/// <summary>
		/// A missing inventory entry counts as zero. With a positive count the badge shows the
		/// number. At zero the add-more icon replaces the badge, whose label keeps its old text
		/// while hidden.
		/// </summary>
		public void RefreshBadgeQuantity() {
			if (m_PowerupSpec != null) {
				int quantity;
				if (!Main.instance.user.inventory.TryGetInventoryItemQuantity(m_PowerupSpec.inventoryItemId, out quantity)) {
					quantity = 0;
				}
				
				if (quantity > 0) {
					m_AddMoreIcon.gameObject.SetActive(false);
					m_BadgeIcon.gameObject.SetActive(true);
					m_BadgeLabel.text = quantity.ToString();
				}
				else {
					m_AddMoreIcon.gameObject.SetActive(true);
					m_BadgeIcon.gameObject.SetActive(false);
				}
			}
		}
	}
}
