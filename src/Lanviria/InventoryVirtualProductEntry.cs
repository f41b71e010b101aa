using Parse;

namespace Lanviria
{
	/// <summary>
	/// A product bought with coins, read from one "coin" row of the server's iap_products: its
	/// coin price and what it rewards. The purchase sends these values back so the server can
	/// reject stale ones.
	/// </summary>
	public class InventoryVirtualProductEntry
	{
		#region Members
		string m_ProductId;
		int m_Price;
		string m_RewardId;
		int m_RewardQuantity;
		#endregion

		#region Properties
		public string productId { get { return m_ProductId; } }
		/// <summary>Coins charged for one.</summary>
		public int price { get { return m_Price; } }
		/// <summary>Inventory item given, e.g. "energy" or "ticket_004".</summary>
		public string rewardId { get { return m_RewardId; } }
		public int rewardQuantity { get { return m_RewardQuantity; } }
		#endregion

		#region Methods
		public static InventoryVirtualProductEntry Create( ParseObject row_ )
		{
			InventoryVirtualProductEntry entry = new InventoryVirtualProductEntry();
			row_.TryGetValue<string>( "product_id", out entry.m_ProductId );
			row_.TryGetValue<int>( "price", out entry.m_Price );
			row_.TryGetValue<string>( "reward_id", out entry.m_RewardId );
			row_.TryGetValue<int>( "reward_quantity", out entry.m_RewardQuantity );
			return entry;
		}
		#endregion
	}
}
