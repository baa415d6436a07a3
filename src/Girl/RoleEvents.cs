/*
 * Declares role event argument types on GameEventArgs. Five stat events carry an Amount,
 * RoleEquipEventArgs carries an EquipType, UseFurnitureEventArgs carries a DecorationType, and
 * EquipUpgradeEventArgs carries nothing.
 */
using Velrezo;
namespace Girl
{
    public class RoleStaminaEventArgs : GameEventArgs<RoleStaminaEventArgs>
    {
        public int Amount { get; set; }
    }

    public class RoleEQEventArgs : GameEventArgs<RoleEQEventArgs>
    {
        public int Amount { get; set; }
    }

    public class RoleCharmEventArgs : GameEventArgs<RoleCharmEventArgs>
    {
        public int Amount { get; set; }
    }

    public class RoleLoveEventArgs : GameEventArgs<RoleLoveEventArgs>
    {
        public int Amount { get; set; }
    }

    public class RoleIQEventArgs : GameEventArgs<RoleIQEventArgs>
    {
        public int Amount { get; set; }
    }

    public class RoleEquipEventArgs : GameEventArgs<RoleEquipEventArgs>
    {
        public EquipType EquipType { get; set; }
    }

    public class UseFurnitureEventArgs: GameEventArgs<UseFurnitureEventArgs>
    {
        public DecorationType DecorationType { get; set; }
    }

    public class EquipUpgradeEventArgs : GameEventArgs<EquipUpgradeEventArgs>
    {
    }

}
