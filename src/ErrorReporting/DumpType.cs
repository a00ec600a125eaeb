/*
 * Lists dump kinds, where None means no dump is written.
 */
namespace NationalInstruments.ErrorReporting
{
    public enum DumpType
    {
        None,
        MiniDump,
        Full
    }
}
