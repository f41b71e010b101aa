/*
 * Holds a reward kind and amount and grants it to the current user: energy goes to the energy
 * store, while coin and the three powerup kinds go into inventory under their own item keys.
 */
using UnityEngine;

namespace Evsaria {
public class ExitReward {
	public enum Style {		
		None,
		Energy,
		Coin,
		Fire,
		Teleport,
		Vacuum,
	};

	private Style m_Style;
	private int m_Quantity;

	public Style style { get { return m_Style; } set { m_Style = value; } }
	public int quantity { get { return m_Quantity; } set { m_Quantity = value; } }

	public static ExitReward Create( ExitReward.Style style_, int quantity_ )
	{
		return new ExitReward() { m_Style = style_, m_Quantity = quantity_ };
	}

	/// <summary>
	/// Only Fire, Teleport and Vacuum powerups map across; any other powerup style yields None.
	/// </summary>
	public static ExitReward.Style ConvertPowerupStyleToExitRewardStyle( EvsariaHelpers.PowerupStyle powerupStyle_ )
	{
		ExitReward.Style style = ExitReward.Style.None;
		switch ( powerupStyle_ ) {
		case EvsariaHelpers.PowerupStyle.Fire:
			style = ExitReward.Style.Fire;
			break;
		case EvsariaHelpers.PowerupStyle.Teleport:
			style = ExitReward.Style.Teleport;
			break;
		case EvsariaHelpers.PowerupStyle.Vacuum:
			style = ExitReward.Style.Vacuum;
			break;
		}
		return style;
	}

	public void Grant()
	{
		// None matches no case and grants nothing; the quantity is passed through as stored.
		switch ( m_Style ) {
		case Style.Energy:
			Main.instance.user.energy.AddEnergy( m_Quantity );
			break;
		case Style.Coin:
			Main.instance.user.inventory.AddInventoryItem( "coin", m_Quantity );
			break;
		case Style.Fire:
			Main.instance.user.inventory.AddInventoryItem( "fire", m_Quantity );
			break;
		case Style.Teleport:
			Main.instance.user.inventory.AddInventoryItem( "teleport", m_Quantity );
			break;
		case Style.Vacuum:
			Main.instance.user.inventory.AddInventoryItem( "vacuum", m_Quantity );
			break;
		}
	}
}
}
