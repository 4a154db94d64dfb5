namespace Fenriro.Engine
{
    /// <summary>
    /// One change read from a module's change log, keyed by path in SortedChangeList: the kind of
    /// change ("Created", "Changed", "Deleted", "Renamed"), the file's size, and for a rename the
    /// path it had before.
    /// </summary>
    public class ListEntry
    {
        public string Type;
        public long Size;
        public string OldName;

        public ListEntry(string _Type, long _Size, string _OldName)
        {
            Type = _Type;
            Size = _Size;
            OldName = _OldName;
        }
    }
}
