namespace Fenriro.SystemController
{
    /// <summary>
    /// The value the engine gives each module in its answer to a pushed master.
    /// </summary>
    public enum OverrideChangesResults
    {
        Failure = 0,
        Success = 1,
    }
}
