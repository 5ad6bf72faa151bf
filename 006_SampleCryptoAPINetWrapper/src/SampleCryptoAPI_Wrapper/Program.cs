/*
 * Console program whose Main does nothing, so running it calls nothing in the wrapper.
 */
using SampleCryptoAPINetWrapper;

namespace SampleCryptoAPI_Wrapper
{
    class Program
    {
        static void Main(string[] args)
        {

        }
    }
}
