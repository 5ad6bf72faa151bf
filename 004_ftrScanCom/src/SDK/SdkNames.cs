// Names of the scanner vendors' .NET SDKs that 004's files refer to. The wrappers call the SDKs'
// native libraries directly, so only these names are needed from them.

namespace BioSdk710_CSD200_CS2008
{
    /// <summary>Result codes of the CSD200 capture API.</summary>
    internal static class CSD200APICodes
    {
        /// <summary>No finger was put on the scanner in time.</summary>
        internal const int ERROR_TIMEOUT = -8;
    }
}

namespace MasterBioWraper
{
}

namespace Wsqpverify
{
}
