/*
 * Mutable record holding an item's current and parent numbers, its name and its path.
 */
namespace PrinoVex.Storage
{
    public class SysObjectForDBMode
    {
        public long Current;
        public long Parent;
        public string Name;
        public string Path;
    }
}
