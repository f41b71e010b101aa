/*
 * Holds the fixed description of one powerup: its style, inventory item and product ids, display
 * name and description, sprite name, unlock level and ball modifier style. Create fills the
 * private fields once, and the read-only properties expose them, so code outside the class cannot
 * change them afterwards.
 */
using Evsaria;

namespace Evsaria
{
	public class PowerupSpec
	{
		private EvsariaHelpers.PowerupStyle 	m_PowerupStyle;
		private string 							m_InventoryItemId;
		private string 							m_InventoryProductId;
		private string 							m_FriendlyName;
		private string 							m_FriendlyDescription;
		private string 							m_SpriteName;
		private int 							m_UnlockedAtLevel;
		private BallModifier.Style 				m_BallModifierStyle;

		public EvsariaHelpers.PowerupStyle powerupStyle		{ get { return m_PowerupStyle; } }
		public string inventoryItemId							{ get { return m_InventoryItemId; } }
		public string inventoryProductId						{ get { return m_InventoryProductId; } }
		public string friendlyName								{ get { return m_FriendlyName; } }
		public string friendlyDescription						{ get { return m_FriendlyDescription; } }
		public string spriteName								{ get { return m_SpriteName; } }
		public int unlockedAtLevel								{ get { return m_UnlockedAtLevel; } }
		public BallModifier.Style ballModifierStyle				{ get { return m_BallModifierStyle; } }

		public static PowerupSpec Create(
			EvsariaHelpers.PowerupStyle 	powerupStyle_,
			string 							inventoryItemId_,
			string 							inventoryProductId_,
			string 							friendlyName_,
			string 							friendlyDescription_,
			string 							spriteName_,
			int 							unlockedAtLevel_,
			BallModifier.Style 				ballModifierStyle_
		)
		{
			// The object initializer can assign the private fields because it runs inside the
			// class. Arguments are stored as given, with no null or range checks.
			return new PowerupSpec {
				m_PowerupStyle 		= powerupStyle_,
				m_InventoryItemId 	= inventoryItemId_,
				m_InventoryProductId = inventoryProductId_,
				m_FriendlyName 		= friendlyName_,
				m_FriendlyDescription = friendlyDescription_,
				m_SpriteName 		= spriteName_,
				m_UnlockedAtLevel 	= unlockedAtLevel_,
				m_BallModifierStyle = ballModifierStyle_
			};
		}
	}
}
