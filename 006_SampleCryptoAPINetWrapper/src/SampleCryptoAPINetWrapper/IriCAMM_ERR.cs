/*
 * Status codes returned by the native library's functions. They are plain ints numbered from zero
 * in declaration order, so IRICAMM_OK is 0, and the wrapper treats only IRICAMM_OK as success.
 */
namespace SampleCryptoAPINetWrapper
{
    public enum IriCAMM_ERR : int
    {
        IRICAMM_OK,
        IRICAMM_INVALID_HANDLE,
        IRICAMM_INVALID_PARAMETER,
        IRICAMM_OUTOFMEMORY,
        IRICAMM_NOT_ENOUGH_MEMORY,
        IRICAMM_IO_FAILED,


        IRISEC_INIT_FAIL,
        IRISEC_BAD_PASSWORD,
        IRISEC_BAD_LEN,
        IRISEC_BAD_DATA,
        IRISEC_BAD_ALGID,
        IRISEC_BAD_KEY,
        IRISEC_BAD_SIG,
        IRISEC_ENCRYPT_ERROR,
        IRISEC_DECRYPT_ERROR,
        IRISEC_IMPORT_ERROR,
        IRISEC_EXPORT_ERROR,
        IRISEC_KEYGEN_ERROR,
        IRISEC_HASH_ERROR,
        IRISEC_SIG_ERROR,
        IRISEC_FAIL
    }
}
