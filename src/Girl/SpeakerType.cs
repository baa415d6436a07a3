namespace Girl
{
    /// <summary>
    /// Who says a chat line: the heroine, someone else, or the system narrator.
    /// </summary>
    public enum SpeakerType
    {
        Self,
        Other,
        System,
    }
}
