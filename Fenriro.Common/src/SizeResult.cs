namespace Fenriro.Common
{
    /// <summary>
    /// Bytes a snapshot adds to the Latest folder and to the history folders, counted while the
    /// change list is processed.
    /// </summary>
    public class SizeResult
    {
        public long ChangeInLatest;
        public long DeltaInHistory;
    }
}
