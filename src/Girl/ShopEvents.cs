/*
 * Declares three event argument types with no payload, for equipment purchase and for furniture
 * upgrade and purchase.
 */
using Velrezo;

namespace Girl
{
    public class EquipBuyEventArgs : GameEventArgs<EquipBuyEventArgs>
    {

    }

    public class FurnitureUpgradeEventArgs : GameEventArgs<FurnitureUpgradeEventArgs>
    {
    }

    public class FurnitureBuyEventArgs : GameEventArgs<FurnitureBuyEventArgs>
    {

    }

}
