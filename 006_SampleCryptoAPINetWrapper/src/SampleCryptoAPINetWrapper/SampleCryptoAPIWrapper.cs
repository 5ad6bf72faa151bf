/*
 * Gives .NET code access to a native crypto library through static methods that copy managed byte
 * arrays into unmanaged memory and call the library's exported functions. CreateCryptoInstance
 * returns an opaque handle, and every other method takes that handle as pclassObject until
 * DeleteCryptoInstance ends it. Each operation copies its input into a Marshal.AllocHGlobal
 * buffer, calls the matching extern in SampleCryptoAPI, and frees that buffer before checking the
 * status. Operations that produce data get back a buffer and length owned by the library. On
 * success they copy these into a new managed array and return the buffer through
 * FreeOutputMessageAPI.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SampleCryptoAPINetWrapper
{
    /// <summary>
    /// The static methods share no state, and each one returns the native function's status
    /// unchanged as an IriCAMM_ERR.
    /// </summary>
    public class SampleCryptoAPIWrapper
    {
        /// <summary>
        /// Returns the native instance pointer as is, so a zero result is not turned into an error
        /// here.
        /// </summary>
        public static IntPtr CreateCryptoInstance()
        {
            return SampleCryptoAPI.CreateCryptoInstanceAPI();
        }

        /// <summary>
        /// Sends the first nInputMessage bytes of pInputMessage. With a 10-byte array and
        /// nInputMessage 4, only bytes 0 to 3 reach the library, and a count larger than the array
        /// makes Marshal.Copy throw.
        /// </summary>
        public static IriCAMM_ERR DecryptAndVerify(IntPtr pclassObject, byte[] pInputMessage, int nInputMessage, out byte[] pOutputMessage, out int nOutputMessage)
        {
            // These defaults hold on failure for pOutputMessage, which stays null. nOutputMessage
            // is overwritten by the native call whatever status it returns.
            pOutputMessage = null;
            nOutputMessage = 0;

            IriCAMM_ERR err;
            IntPtr ptrInputMessage = Marshal.AllocHGlobal(nInputMessage);
            Marshal.Copy(pInputMessage, 0, ptrInputMessage, nInputMessage);

            IntPtr ptrOutputMessage;
            err = SampleCryptoAPI.DecryptAndVerifyAPI(pclassObject, ptrInputMessage, nInputMessage, out ptrOutputMessage, out nOutputMessage);

            // The input copy is released right after the call and before the status check, so it
            // is freed on both success and failure.
            Marshal.FreeHGlobal(ptrInputMessage);
            if (err == IriCAMM_ERR.IRICAMM_OK)
            {
                // The result must be copied into managed memory before FreeOutputMessageAPI runs,
                // because reading ptrOutputMessage afterwards would touch released memory.
                pOutputMessage = new byte[nOutputMessage];
                Marshal.Copy(ptrOutputMessage, pOutputMessage, 0, nOutputMessage);
                if (ptrOutputMessage != IntPtr.Zero)
                {
                    // The output buffer came from the native library, so it goes back through that
                    // library's release function with the same instance rather than through
                    // Marshal.FreeHGlobal.
                    SampleCryptoAPI.FreeOutputMessageAPI(pclassObject, ref ptrOutputMessage);
                    ptrOutputMessage = IntPtr.Zero;
                }
            }

            return err;
        }

        /// <summary>
        /// Uses the same copy, call, copy-out and release steps as DecryptAndVerify, calling
        /// EncryptUserNonVolatileInfoAPI. On a non-OK status no output array is built and nothing
        /// is released.
        /// </summary>
        public static IriCAMM_ERR EncryptUserNonVolatileInfo(IntPtr pclassObject, byte[] pInputMessage, int nInputMessage, out byte[] pOutputMessage, out int nOutputMessage)
        {
            pOutputMessage = null;
            nOutputMessage = 0;

            IriCAMM_ERR err;
            IntPtr ptrInputMessage = Marshal.AllocHGlobal(nInputMessage);
            Marshal.Copy(pInputMessage, 0, ptrInputMessage, nInputMessage);

            IntPtr ptrOutputMessage;
            err = SampleCryptoAPI.EncryptUserNonVolatileInfoAPI(pclassObject, ptrInputMessage, nInputMessage, out ptrOutputMessage, out nOutputMessage);

            Marshal.FreeHGlobal(ptrInputMessage);
            if (err == IriCAMM_ERR.IRICAMM_OK)
            {
                pOutputMessage = new byte[nOutputMessage];
                Marshal.Copy(ptrOutputMessage, pOutputMessage, 0, nOutputMessage);
                if (ptrOutputMessage != IntPtr.Zero)
                {
                    SampleCryptoAPI.FreeOutputMessageAPI(pclassObject, ref ptrOutputMessage);
                    ptrOutputMessage = IntPtr.Zero;
                }
            }

            return err;
        }

        /// <summary>
        /// Passes the first nCertificate bytes of pCertificate to the native import and returns its
        /// status. The unmanaged copy is freed once the call returns.
        /// </summary>
        public static IriCAMM_ERR ImportCRCustPKCS8(IntPtr pclassObject, byte[] pCertificate, int nCertificate)
        {
            IriCAMM_ERR err;

            IntPtr ptrCertificate = Marshal.AllocHGlobal(nCertificate);
            Marshal.Copy(pCertificate, 0, ptrCertificate, nCertificate);

            err = SampleCryptoAPI.ImportCRCustPKCS8API(pclassObject, ptrCertificate, nCertificate);

            Marshal.FreeHGlobal(ptrCertificate);

            return err;
        }

        /// <summary>
        /// Same steps as ImportCRCustPKCS8, calling ImportCUCamX509API.
        /// </summary>
        public static IriCAMM_ERR ImportCUCamX509(IntPtr pclassObject, byte[] pCertificate, int nCertificate)
        {
            IriCAMM_ERR err;

            IntPtr ptrCertificate = Marshal.AllocHGlobal(nCertificate);
            Marshal.Copy(pCertificate, 0, ptrCertificate, nCertificate);

            err = SampleCryptoAPI.ImportCUCamX509API(pclassObject, ptrCertificate, nCertificate);

            Marshal.FreeHGlobal(ptrCertificate);

            return err;
        }

        /// <summary>
        /// The password is optional and is passed as raw bytes with an explicit length.
        /// </summary>
        public static IriCAMM_ERR ImportPKCS12Certificate(IntPtr pclassObject, byte[] szPassword, int nPassword, byte[] pCertificate, int nCertificate)
        {
            IriCAMM_ERR err;
            // A zero or negative nPassword leaves this at IntPtr.Zero, so the native call gets a
            // null password along with that length. In that case szPassword is never read and may
            // be null.
            IntPtr ptrPassword = IntPtr.Zero;
            if (nPassword > 0)
            {
                ptrPassword = Marshal.AllocHGlobal(nPassword);
                Marshal.Copy(szPassword, 0, ptrPassword, nPassword);
            }

            IntPtr ptrCertificate = Marshal.AllocHGlobal(nCertificate);
            Marshal.Copy(pCertificate, 0, ptrCertificate, nCertificate);

            err = SampleCryptoAPI.ImportPKCS12CertificateAPI(pclassObject, ptrPassword, nPassword, ptrCertificate, nCertificate);

            // Marshal.FreeHGlobal does nothing for IntPtr.Zero, so no guard is needed when no
            // password was copied.
            Marshal.FreeHGlobal(ptrPassword);
            Marshal.FreeHGlobal(ptrCertificate);

            return err;
        }

        /// <summary>
        /// Same steps as ImportCRCustPKCS8, calling ImportX509CertificateAPI.
        /// </summary>
        public static IriCAMM_ERR ImportX509Certificate(IntPtr pclassObject, byte[] pCertificate, int nCertificate)
        {
            IriCAMM_ERR err;

            IntPtr ptrCertificate = Marshal.AllocHGlobal(nCertificate);
            Marshal.Copy(pCertificate, 0, ptrCertificate, nCertificate);

            err = SampleCryptoAPI.ImportX509CertificateAPI(pclassObject, ptrCertificate, nCertificate);

            Marshal.FreeHGlobal(ptrCertificate);

            return err;
        }

        /// <summary>
        /// Returns the native output, sized by nOutputMessage, using the same copy-then-release
        /// sequence as DecryptAndVerify.
        /// </summary>
        public static IriCAMM_ERR Sign(IntPtr pclassObject, byte[] pInputMessage, int nInputMessage, out byte[] pOutputMessage, out int nOutputMessage)
        {
            pOutputMessage = null;
            nOutputMessage = 0;

            IriCAMM_ERR err;
            IntPtr ptrInputMessage = Marshal.AllocHGlobal(nInputMessage);
            Marshal.Copy(pInputMessage, 0, ptrInputMessage, nInputMessage);

            IntPtr ptrOutputMessage;
            err = SampleCryptoAPI.SignAPI(pclassObject, ptrInputMessage, nInputMessage, out ptrOutputMessage, out nOutputMessage);

            Marshal.FreeHGlobal(ptrInputMessage);
            if (err == IriCAMM_ERR.IRICAMM_OK)
            {
                pOutputMessage = new byte[nOutputMessage];
                Marshal.Copy(ptrOutputMessage, pOutputMessage, 0, nOutputMessage);
                if (ptrOutputMessage != IntPtr.Zero)
                {
                    SampleCryptoAPI.FreeOutputMessageAPI(pclassObject, ref ptrOutputMessage);
                    ptrOutputMessage = IntPtr.Zero;
                }
            }

            return err;
        }

        /// <summary>
        /// Same sequence as Sign, calling SignAndEncryptAPI. The output array exists only when the
        /// status is IRICAMM_OK.
        /// </summary>
        public static IriCAMM_ERR SignAndEncrypt(IntPtr pclassObject, byte[] pInputMessage, int nInputMessage, out byte[] pOutputMessage, out int nOutputMessage)
        {
            pOutputMessage = null;
            nOutputMessage = 0;

            IriCAMM_ERR err;
            IntPtr ptrInputMessage = Marshal.AllocHGlobal(nInputMessage);
            Marshal.Copy(pInputMessage, 0, ptrInputMessage, nInputMessage);

            IntPtr ptrOutputMessage;
            err = SampleCryptoAPI.SignAndEncryptAPI(pclassObject, ptrInputMessage, nInputMessage, out ptrOutputMessage, out nOutputMessage);

            Marshal.FreeHGlobal(ptrInputMessage);
            if (err == IriCAMM_ERR.IRICAMM_OK)
            {
                pOutputMessage = new byte[nOutputMessage];
                Marshal.Copy(ptrOutputMessage, pOutputMessage, 0, nOutputMessage);
                if (ptrOutputMessage != IntPtr.Zero)
                {
                    SampleCryptoAPI.FreeOutputMessageAPI(pclassObject, ref ptrOutputMessage);
                    ptrOutputMessage = IntPtr.Zero;
                }
            }

            return err;
        }

        /// <summary>
        /// The native function receives a reference to this method's local copy of the handle, so
        /// any change it makes never reaches the caller. The caller's handle must not be passed to
        /// any method after this call.
        /// </summary>
        public static void DeleteCryptoInstance(IntPtr pclassObject)
        {
            SampleCryptoAPI.DeleteCryptoInstanceAPI(ref pclassObject);
        }

        /// <summary>
        /// Returns only the status, and no output buffer is produced, so FreeOutputMessageAPI is
        /// not called.
        /// </summary>
        public static IriCAMM_ERR Verify(IntPtr pclassObject, byte[] pInputMessage, int nInputMessage)
        {
            IriCAMM_ERR err;
            IntPtr ptrInputMessage = Marshal.AllocHGlobal(nInputMessage);

            Marshal.Copy(pInputMessage, 0, ptrInputMessage, nInputMessage);


            err = SampleCryptoAPI.VerifyAPI(pclassObject, ptrInputMessage, nInputMessage);

            Marshal.FreeHGlobal(ptrInputMessage);

            return err;
        }

        private IntPtr ptrOutputMessage = IntPtr.Zero;
    }

    /// <summary>
    /// Declares the exports of SampleCryptoAPI.dll, each bound by its exact exported symbol string
    /// with the cdecl convention. The IriCAMM_ERR returns are read as the enum's underlying int.
    /// </summary>
    internal class SampleCryptoAPI
    {
        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?CreateCryptoInstanceAPI@@YAPAUSampleCryptoAPI@@XZ", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateCryptoInstanceAPI();

        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?DeleteCryptoInstanceAPI@@YAXAAPAUSampleCryptoAPI@@@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteCryptoInstanceAPI(ref IntPtr pclassObject);


        /// <summary>
        /// Functions that produce output write a library-owned pointer and byte count through their
        /// out parameters, and that pointer is handed back here with the same instance.
        /// </summary>
        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?FreeOutputMessageAPI@@YAXPAUSampleCryptoAPI@@AAPAE@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeOutputMessageAPI(IntPtr pclassObject, ref IntPtr pOutputMessage);


        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?DecryptAndVerifyAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEHAAPAEAAH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR DecryptAndVerifyAPI(IntPtr pclassObject, IntPtr pInputMessage, int nInputMessage, out IntPtr pOutputMessage, out int nOutputMessage);

        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?EncryptUserNonVolatileInfoAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEHAAPAEAAH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR EncryptUserNonVolatileInfoAPI(IntPtr pclassObject, IntPtr pInputMessage, int nInputMessage, out IntPtr pOutputMessage, out int nOutputMessage);

        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?ImportCRCustPKCS8API@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR ImportCRCustPKCS8API(IntPtr pclassObject, IntPtr pCertificate, int nCertificate);


        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?ImportCUCamX509API@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR ImportCUCamX509API(IntPtr pclassObject, IntPtr pCertificate, int nCertificate);


        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?ImportPKCS12CertificateAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEH1H@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR ImportPKCS12CertificateAPI(IntPtr pclassObject, IntPtr szPassword, int nPassword, IntPtr pCertificate, int nCertificate);

        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?ImportX509CertificateAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR ImportX509CertificateAPI(IntPtr pclassObject, IntPtr pCertificate, int nCertificate);

        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?SignAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEHAAPAEAAH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR SignAPI(IntPtr pclassObject, IntPtr pInputMessage, int nInputMessage, out IntPtr pOutputMessage, out int nOutputMessage);

        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?SignAndEncryptAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEHAAPAEAAH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR SignAndEncryptAPI(IntPtr pclassObject, IntPtr pInputMessage, int nInputMessage, out IntPtr pOutputMessage, out int nOutputMessage);


        [DllImport("SampleCryptoAPI.dll", EntryPoint = "?VerifyAPI@@YA?AW4EErrors@@PAUSampleCryptoAPI@@PAEH@Z", CallingConvention = CallingConvention.Cdecl)]
        public static extern IriCAMM_ERR VerifyAPI(IntPtr pclassObject, IntPtr pInputMessage, int nInputMessage);
    }
}
