/*
 * Editor subtype whose overrides only call the base enable and disable handlers.
 */
namespace Lanviria
{
	public class InventoryEditor : Inventory
	{
		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}
	}
}
