/*
 * String constants used as notification keys. All sixteen values are distinct, so no two keys
 * collide. Because they are const, callers compile the values in, and changing one requires
 * rebuilding the code that uses it.
 */
namespace Girl
{
    public class RedDotType
    {
        public const string NotifyHomeNewLevel = "新关卡-家里";
        public const string NotifySchoolNewLevel = "新关卡-学校";
        public const string NotifyStreetNewLevel = "新关卡-逛街";
        public const string NotifyPartyNewLevel = "新关卡-约会";
        public const string NotifyWorkNewLevel = "新关卡-工作";
        public const string NotifyEquipUpgrade = "升级装备";
        public const string NotifyEquipBuy = "买装备";
        public const string NotifyEquipUnlock = "解锁装备";
        public const string NotifyStudy = "学习";
        public const string NotifyHousework = "家务";
        public const string NotifyReset = "休息";
        public const string NotifyBonus = "每天奖励";
        public const string NotifyNextDay = "下一天";
        public const string NotifyFurnitureUpgrade = "升级家具";
        public const string NotifyFurnitureBuy = "买家具";
        public const string NotifyFurnitureUnlock = "解锁家具";
    }
}
