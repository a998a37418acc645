// Stand-in for the LZMA SDK's progress interface (the SDK is not served by the package
// registry); only what the Updater calls. The coding itself is done by SharpCompress.
namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }

    public enum CoderPropID
    {
        DictionarySize,
        PosStateBits,
        LitContextBits,
        LitPosBits,
        Algorithm,
        NumFastBytes,
        MatchFinder,
        EndMarker
    }
}
