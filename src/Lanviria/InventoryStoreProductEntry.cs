using System.Globalization;
using Parse;
using Prime31;

namespace Lanviria
{
	/// <summary>
	/// A coin pack sold through the platform store: the store's product (its id is what gets
	/// purchased) joined with its iap_products row (coins given, dollar price, sale).
	/// </summary>
	public class InventoryStoreProductEntry
	{
		#region Members
		string m_StoreProductIdentifier;
		double m_Price;
		int m_Quantity;
		int m_SalePercentage;
		#endregion

		#region Properties
		public string storeProductIdentifier { get { return m_StoreProductIdentifier; } }
		/// <summary>The row's price in US dollars, e.g. "$0.99".</summary>
		public string priceFomatted { get { return "$" + m_Price.ToString( "0.00", CultureInfo.InvariantCulture ); } }
		/// <summary>Coins the pack gives.</summary>
		public int quantity { get { return m_Quantity; } }
		public bool isOnSale { get { return m_SalePercentage > 0; } }
		public int salePercentage { get { return m_SalePercentage; } }
		#endregion

		#region Methods
		public static InventoryStoreProductEntry Create( IAPProduct storeProduct_, ParseObject row_ )
		{
			InventoryStoreProductEntry entry = new InventoryStoreProductEntry();
			entry.m_StoreProductIdentifier = storeProduct_.productId;
			row_.TryGetValue<double>( "price", out entry.m_Price );
			row_.TryGetValue<int>( "reward_quantity", out entry.m_Quantity );
			row_.TryGetValue<int>( "sale_percentage", out entry.m_SalePercentage );
			return entry;
		}

		/// <summary>
		/// Cheapest first, for List.Sort.
		/// </summary>
		public static int ComparePrice( InventoryStoreProductEntry a_, InventoryStoreProductEntry b_ )
		{
			return a_.m_Price.CompareTo( b_.m_Price );
		}
		#endregion
	}
}
