/*
 * Runs against one native session from CreateCryptoInstance, which every call shares. The key and
 * certificate imports come first so that the signing and encryption steps have keys to use. A
 * fixed message is then signed and verified, sealed and opened, and encrypted as user info, with
 * each result code printed in turn.
 */
using System;
using System.IO;
using System.Text;
using SampleCryptoAPINetWrapper;

namespace CryptoExample
{
    /// <summary>
    /// Calls each static method of the wrapper once: CryptoExample.exe KEYDIR PASSWORD, where KEYDIR
    /// holds id.p12 (own key and certificate, under PASSWORD), cert.pem (its certificate, trusted
    /// and encrypted for) and customer.pem (a PKCS#8 key). Stops with exit code 1 at the first call that fails.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Prints the call's result and ends the process on any code other than IRICAMM_OK, so each
        /// later call runs only after all earlier ones succeeded.
        /// </summary>
        static void Check(string call, IriCAMM_ERR err)
        {
            Console.WriteLine(call + ": " + err);
            if (err != IriCAMM_ERR.IRICAMM_OK) Environment.Exit(1);
        }

        static void Main(string[] args)
        {
            // A local function that reads a named file from KEYDIR; its name hides the File class,
            // so the body spells out System.IO.File.
            byte[] File(string name) => System.IO.File.ReadAllBytes(Path.Combine(args[0], name));
            byte[] password = Encoding.UTF8.GetBytes(args[1]), p12 = File("id.p12"), cert = File("cert.pem"), customer = File("customer.pem");
            byte[] message = Encoding.UTF8.GetBytes("example message"), signed, sealedMessage, opened, info;
            int nSigned, nSealed, nOpened, nInfo;

            IntPtr session = SampleCryptoAPIWrapper.CreateCryptoInstance();
            Check("ImportPKCS12Certificate", SampleCryptoAPIWrapper.ImportPKCS12Certificate(session, password, password.Length, p12, p12.Length));
            Check("ImportX509Certificate", SampleCryptoAPIWrapper.ImportX509Certificate(session, cert, cert.Length));
            Check("ImportCUCamX509", SampleCryptoAPIWrapper.ImportCUCamX509(session, cert, cert.Length));
            Check("ImportCRCustPKCS8", SampleCryptoAPIWrapper.ImportCRCustPKCS8(session, customer, customer.Length));
            // The signed bytes and their reported length nSigned are passed on as they are to
            // Verify.
            Check("Sign", SampleCryptoAPIWrapper.Sign(session, message, message.Length, out signed, out nSigned));
            Check("Verify", SampleCryptoAPIWrapper.Verify(session, signed, nSigned));
            Check("SignAndEncrypt", SampleCryptoAPIWrapper.SignAndEncrypt(session, message, message.Length, out sealedMessage, out nSealed));
            Check("DecryptAndVerify", SampleCryptoAPIWrapper.DecryptAndVerify(session, sealedMessage, nSealed, out opened, out nOpened));
            // Decodes only the first nOpened bytes, the length DecryptAndVerify reported.
            Console.WriteLine("decrypted: " + Encoding.UTF8.GetString(opened, 0, nOpened));
            Check("EncryptUserNonVolatileInfo", SampleCryptoAPIWrapper.EncryptUserNonVolatileInfo(session, message, message.Length, out info, out nInfo));
            Console.WriteLine("encrypted user info: " + nInfo + " bytes");
            // Reached, and the session freed, only when every Check passed.
            SampleCryptoAPIWrapper.DeleteCryptoInstance(session);
        }
    }
}
