namespace Girl
{
    /// <summary>
    /// The furniture slots of FurnitureInfo.
    /// </summary>
    public enum DecorationType
    {
        Bed,
        Picture,
        Desk,
        Clock,
    }
}
