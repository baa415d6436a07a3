namespace Girl
{
    /// <summary>
    /// What a reward gives: stars (Start), hearts (Life), a role stat, or car-trading rounds.
    /// </summary>
    public enum RewardType
    {
        Start,
        Life,
        Stamina,
        EQ,
        Charm,
        Love,
        IQ,
        Round,
    }
}
