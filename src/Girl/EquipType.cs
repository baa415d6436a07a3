namespace Girl
{
    /// <summary>
    /// The outfit slots of RoleInfo.
    /// </summary>
    public enum EquipType
    {
        Face,
        Cloth,
        HairFront,
        HairTail,
        Hand,
        Shoe,
        Leg,
        Grasses,
    }
}
