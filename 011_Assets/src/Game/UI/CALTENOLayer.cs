namespace Engine.CALTENO
{
    // Where a CALTENORoot panel sits: Middle panels are the stacked windows (show/hide hooks), Top ones stay above them.
    public enum CALTENOLayer
    {
        Bottom,
        Middle,
        Top,
    }
}
