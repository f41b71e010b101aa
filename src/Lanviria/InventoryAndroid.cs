/*
 * Android subtype that adds nothing to the base Inventory behaviour.
 */
using UnityEngine;

namespace Lanviria
{
    public class InventoryAndroid : Inventory
    {
    }
}
