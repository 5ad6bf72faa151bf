/*
 * Tests the native crypto wrapper with keys that the openssl command line makes when the test
 * class starts. CryptoKeys is a class fixture. It creates a temporary folder and writes a key, a
 * self-signed certificate and a password-protected PKCS#12 for each of two parties, plus a
 * customer RSA key, then deletes the folder on dispose. Each test opens one or two wrapper
 * sessions, imports some of those files and checks the result codes of signing, verifying, sealing
 * and opening one fixed message. Each test deletes its sessions as its last step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using SampleCryptoAPINetWrapper;
using Xunit;
using W = SampleCryptoAPINetWrapper.SampleCryptoAPIWrapper;

namespace Tests
{
    /// <summary>
    /// Keys and certificates made by openssl for the crypto tests: two parties ("host" and
    /// "camera"), each a key, its self-signed certificate and both in a PKCS#12 under Password,
    /// and a customer PKCS#8 key.
    /// </summary>
    public sealed class CryptoKeys : IDisposable
    {
        /// <summary>
        /// This one value is both the -passout of the PKCS#12 export and, as ASCII bytes, the
        /// password Session imports with, so the two always match.
        /// </summary>
        public const string Password = "secret";
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no dashes) gives each fixture instance its own
        /// folder under the temp path.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cryptotests-" + Guid.NewGuid().ToString("N"));

        public CryptoKeys()
        {
            Directory.CreateDirectory(Dir);
            foreach (var party in new[] { "host", "camera" })
            {
                // -nodes leaves the private key unencrypted and -days 1 makes the certificate
                // valid for one day. For "host" this writes host.key and host.pem into Dir,
                // because Openssl runs with Dir as its working directory.
                Openssl($"req -x509 -newkey rsa:2048 -nodes -subj /CN={party} -days 1 -keyout {party}.key -out {party}.pem");
                // Needs the .key and .pem from the step above, and bundles them into party.p12
                // under Password.
                Openssl($"pkcs12 -export -inkey {party}.key -in {party}.pem -passout pass:{Password} -out {party}.p12");
            }
            // genpkey writes the key in PKCS#8 PEM form, which is what ImportCRCustPKCS8 is given
            // in S2 and S5.
            Openssl("genpkey -algorithm RSA -out customer.pem");
        }

        public void Openssl(string arguments)
        {
            var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                // Standard error is read to its end before WaitForExit, so a child that fills the
                // pipe cannot block while the test waits on it.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit fails the fixture constructor, so every test in the class fails
                // with the openssl arguments and their error text.
                Assert.True(process.ExitCode == 0, "openssl " + arguments + ": " + error);
            }
        }

        /// <summary>
        /// System.IO.File is spelled out because this method's own name, File, hides the type
        /// inside the class.
        /// </summary>
        public byte[] File(string name) => System.IO.File.ReadAllBytes(Path.Combine(Dir, name));

        /// <summary>
        /// Recursive delete removes the folder together with every generated file.
        /// </summary>
        public void Dispose() => Directory.Delete(Dir, true);
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one CryptoKeys for all tests here and disposes it after the
    /// last one.
    /// </summary>
    public class SampleCryptoTests : IClassFixture<CryptoKeys>
    {
        private static readonly byte[] Message = Encoding.UTF8.GetBytes("transaction 42: pay 100.00");
        private readonly CryptoKeys keys;

        public SampleCryptoTests(CryptoKeys keys) => this.keys = keys;

        /// <summary>A session holding the party's PKCS#12 that trusts and encrypts for the peer.</summary>
        private IntPtr Session(string party, string peer)
        {
            IntPtr session = W.CreateCryptoInstance();
            // The party's own PKCS#12 supplies its private key, and the peer's .pem is passed to
            // both certificate imports below.
            byte[] password = Encoding.ASCII.GetBytes(CryptoKeys.Password), p12 = keys.File(party + ".p12"), cert = keys.File(peer + ".pem");
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.ImportPKCS12Certificate(session, password, password.Length, p12, p12.Length));
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.ImportX509Certificate(session, cert, cert.Length));
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.ImportCUCamX509(session, cert, cert.Length));
            return session;
        }

        [Fact]
        public void S1_SessionIsCreatedEmptyAndDeleted()
        {
            IntPtr session = W.CreateCryptoInstance();
            Assert.NotEqual(IntPtr.Zero, session);
            // A fresh session holds no key, so Sign fails with IRISEC_BAD_KEY and leaves its
            // output array null.
            Assert.Equal(IriCAMM_ERR.IRISEC_BAD_KEY, W.Sign(session, Message, Message.Length, out byte[] signed, out int n));
            Assert.Null(signed);
            W.DeleteCryptoInstance(session);
        }

        [Fact]
        public void S2_EachImportTakesItsInput()
        {
            IntPtr session = Session("host", "camera");
            byte[] customer = keys.File("customer.pem");
            // This adds the customer key import on top of the three imports Session already
            // asserts.
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.ImportCRCustPKCS8(session, customer, customer.Length));
            W.DeleteCryptoInstance(session);
        }

        [Fact]
        public void S3_SignThenVerify()
        {
            // The two sessions mirror each other: host holds the host key and the camera
            // certificate, camera the reverse, so what one signs the other can check.
            IntPtr host = Session("host", "camera"), camera = Session("camera", "host");
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.Sign(host, Message, Message.Length, out byte[] signed, out int n));
            // Only the n bytes reported by Sign are passed on.
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.Verify(camera, signed, n));
            W.DeleteCryptoInstance(host);
            W.DeleteCryptoInstance(camera);
        }

        [Fact]
        public void S4_SignAndEncryptThenDecryptAndVerify()
        {
            IntPtr host = Session("host", "camera"), camera = Session("camera", "host");
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.SignAndEncrypt(host, Message, Message.Length, out byte[] sealedMessage, out int n));
            // Decoding the ciphertext as UTF-8 is only a way to search it for the plaintext word;
            // bytes that are not valid UTF-8 become replacement characters.
            Assert.DoesNotContain("transaction", Encoding.UTF8.GetString(sealedMessage));
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.DecryptAndVerify(camera, sealedMessage, n, out byte[] opened, out int nOpened));
            // Assert.Equal on two byte arrays compares them element by element.
            Assert.Equal(Message, opened);
            W.DeleteCryptoInstance(host);
            W.DeleteCryptoInstance(camera);
        }

        [Fact]
        public void S5_UserInfoIsEncryptedForTheCustomerKey()
        {
            // This session skips Session's imports and holds only the customer key.
            IntPtr session = W.CreateCryptoInstance();
            byte[] customer = keys.File("customer.pem");
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.ImportCRCustPKCS8(session, customer, customer.Length));
            Assert.Equal(IriCAMM_ERR.IRICAMM_OK, W.EncryptUserNonVolatileInfo(session, Message, Message.Length, out byte[] info, out int n));
            Assert.True(n > 0 && n == info.Length);
            W.DeleteCryptoInstance(session);
        }
    }
}
