/*
 * Exposes an ASP.NET Web API controller through which a local client drives attached kiosk
 * hardware and keeps small files beside the executable. Most device actions create a fresh
 * ftrScanClass per request, forward the body fields, and return the helper's result with HTTP 200;
 * failures are mostly reported as status strings ("0" for success, other digits for failure)
 * rather than as HTTP errors. Other actions read or write files under the Data folder or a
 * caller-named folder, query WMI or the registry for machine identifiers, build ESC/POS image
 * bytes for serial receipt printers, and exchange length-prefixed frames with a local named pipe.
 * The static hashtable is rebuilt by each device-type lookup before it is scanned. The static
 * passPhrase is shared by the Rijndael and BCEngine actions and by GetFacePidData's decryption of
 * pipe replies, while the machine's WMI UUID keys the 3DES-protected fistackid file, so
 * StoreFIStackID and GetFIStackID agree only where the same UUID is reported.
 */
using ftrScanCom;
using ftrScanCom.Utils;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Windows.Forms;
using ThermalDotNet;
using Utils.Utilities;


namespace velsaTor.Controllers
{
    /// <summary>
    /// CORS allows any origin, header and HTTP method, so browser pages served from elsewhere can
    /// call these actions.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class ServiceController : ApiController
    {
        /// <summary>
        /// Shared by all requests. FillHashTableWithVIDPID and FillHashTableWithVIDPID_RuPay each
        /// replace it with a new table that maps a device-type key to one or more "VID,PID" pairs
        /// separated by '|'.
        /// </summary>
        private static Hashtable hashtable = null;
        /// <summary>
        /// Used by getRequestInfo, getRequestInfoDe, the two BCEngine actions and GetFacePidData.
        /// Changing it breaks decryption of anything produced under the old value.
        /// </summary>
        private static string passPhrase = "<PASS_PHRASE>";        // can be any string
        /// <summary>
        /// IV for the TripleDES Encrypt/Decrypt pair: its 8 UTF-8 bytes match the 8-byte 3DES
        /// block. Encrypt1 and Decrypt1 declare their own 16-byte local of the same name and ignore
        /// this field.
        /// </summary>
        private static string initVector = "12038090";

        /// <summary>
        /// Web API builds a new controller for each request, so only the static fields survive
        /// between calls.
        /// </summary>
        public ServiceController()
        {
            
        }

        /// <summary>
        /// Simple parameter types bind from the URI by default, so a and b come from the query
        /// string.
        /// </summary>
        public IHttpActionResult GetAdd(int a, int b)
        {
            return Content(System.Net.HttpStatusCode.OK, a + b);
        }

        [HttpGet]
        [STAThread]
        public IHttpActionResult GetScanQrCodeData()
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            // The lambda captures output, and the Join below blocks the request thread until the
            // scan finishes, so the value returned is the scanner's result and not the initial
            // empty string.
            Thread thread = new Thread(() =>
            {
                output = helper.ScanQRCode();
            });
            // Apartment state can only be set before Start; setting it afterwards throws.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the process alive at shutdown, although Join still
            // waits for it here.
            thread.IsBackground = true;
            thread.Start();
            thread.Join();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        [STAThread]
        public IHttpActionResult GetSwipeCardData()
        {
            string output = string.Empty;
            var helper = new ftrScanClass();
            // Runs directly on the request thread with no try, so an exception from the helper
            // surfaces as an error response instead of a body.
            output = helper.SwipeCard("1");

            return Content(System.Net.HttpStatusCode.OK, output);
        }
        [HttpPost]
        [STAThread]
        public IHttpActionResult GetSwipeCardDataEMV([FromBody] string amount)
        {
            string output = string.Empty;
            var helper = new ftrScanClass();

            try
            {
                // The amount is appended after "1#", so for example "250" becomes "1#250". Any
                // exception is swallowed and leaves output empty, still with HTTP 200.
                output = helper.SwipeCard("1#" + amount);
            }
            catch (Exception)
            {
            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        [STAThread]
        public IHttpActionResult CompleteEMVTransaction([FromBody] EmvInput input)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            // A missing or unparsable body leaves input null, and this dereference throws. Web API
            // then turns that into an error response, not an empty 200; the same holds for the
            // other body-bound actions without a try.
            output = helper.CompleteEMVTrans(input.swipeDeviceType, input.otherParams);

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult GetPinBlockData([FromBody] RuPayPinBlockInputData input)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            // Same pass-through shape as the neighbouring actions: a fresh helper per call, the
            // body fields forwarded, and the helper's string returned unchanged.
            output = helper.GetPinBlock(input.swipeDeviceType, input.track2Data);

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult GetOtpBlockData([FromBody] RuPayOtpBlockInputData input)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            output = helper.GetOTPBlock(input.swipeDeviceType, input.track2Data, input.otpLength);

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult InjectTpkTdk([FromBody] RuPayInjectTpkTdkInput input)
        {
            bool output = false;

            var helper = new ftrScanClass();

            output = helper.InjectKeyToDevice(input.swipeDeviceType, input.tpk, input.tdk);

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult InjectTmk([FromBody] RuPayInjectTmkInput input)
        {
            bool output = false;

            var helper = new ftrScanClass();

            // InjectTmk and InjectDtmk bind the same RuPayInjectTmkInput type and differ only in
            // which helper method receives its tmk.
            output = helper.InjectKeyTMKToDevice(input.swipeDeviceType, input.tmk);

            return Content(System.Net.HttpStatusCode.OK, output);
        }
        [HttpPost]
        public IHttpActionResult InjectDtmk([FromBody] RuPayInjectTmkInput input)
        {
            bool output = false;

            var helper = new ftrScanClass();

            output = helper.InjectKeyDTMKToDevice(input.swipeDeviceType, input.tmk);

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult OpenPassbookPrinter()
        {
            bool output = false;

            var helper = new ftrScanClass();

            // This open, eject, status and print set has a parallel TVSSP40_ set below that calls
            // the TVSSP40_ helper methods with the same argument shapes.
            output = helper.OpenPassbookPrinter();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult GetPaxDeviceID()
        {
            string output = "0";

            var helper = new ftrScanClass();

            output = helper.GetPaxDeviceID();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult EjectPassBook()
        {
            bool output = false;

            var helper = new ftrScanClass();

            output = helper.EjectPassBook();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult CheckPaperStatus()
        {
            var output = 0;

            var helper = new ftrScanClass();

            output = helper.CheckPaperStatus();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult PrintPassbook([FromBody] PassBookPrintInput input)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            try
            {
                // Exact, case-sensitive match: only "NORBENO" selects that label, and any other
                // bank, including null, prints under "ELRANIX". A null input throws inside the try
                // and yields an empty body.
                if (input.bank == "NORBENO")
                {
                    output = helper.PrintPassbookELRANIX(input.printData, input.font, input.cpi, input.lpi, input.linesPrinted, input.secondPageheaderSpaceReqd, input.isPageBreakAtThirty, input.maxLinesPassbookCanPrint, input.firstPageVerticalStartIndex, "NORBENO");
                }
                else
                {
                    output = helper.PrintPassbookELRANIX(input.printData, input.font, input.cpi, input.lpi, input.linesPrinted, input.secondPageheaderSpaceReqd, input.isPageBreakAtThirty, input.maxLinesPassbookCanPrint, input.firstPageVerticalStartIndex, "ELRANIX");
                }
            }
            catch
            {
            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult TVSSP40_OpenPassbookPrinter()
        {
            bool output = false;

            var helper = new ftrScanClass();

            output = helper.TVSSP40_OpenPassbookPrinter();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult TVSSP40_EjectPassBook()
        {
            bool output = false;

            var helper = new ftrScanClass();

            output = helper.TVSSP40_EjectPassBook();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult TVSSP40_CheckPaperStatus()
        {
            var output = 0;

            var helper = new ftrScanClass();

            output = helper.TVSSP40_CheckPaperStatus();

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult TVSSP40_PrintPassbook([FromBody] PassBookPrintInput input)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            try
            {
                // Takes the same PassBookPrintInput as PrintPassbook but ignores its bank field.
                // Any exception leaves an empty body.
                output = helper.TVSSP40_PrintPassbook(input.printData, input.font, input.cpi, input.lpi, input.linesPrinted, input.secondPageheaderSpaceReqd, input.isPageBreakAtThirty, input.maxLinesPassbookCanPrint, input.firstPageVerticalStartIndex);
            }
            catch
            {
            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult SetData([FromBody] RequestData input)
        {
            String status = "1";
            // Putting in Application Directory

            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            // Keys are stored as files in the Data folder beside the executable. GetData,
            // DeleteKeys, DeleteAllKeys and the fistackid file share this folder, so a key named
            // fistackid overwrites that file and DeleteAllKeys removes it.
            var dataFolder = Path.Combine(executaingPath, "Data");

            try
            {
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }

                // A key that escapes the folder, such as "..\\x", gives null. File.Exists(null) is
                // false and File.Create(null) throws, which the catch turns into status "1".
                var sFile = PathInFolder(dataFolder, input.Key);

                if (!File.Exists(sFile))
                {
                    File.Create(sFile).Dispose();
                }

                // StreamWriter(path) truncates the file, so each call replaces the whole stored
                // value rather than appending to it.
                using (TextWriter tw = new StreamWriter(sFile))
                {
                    // Written with StreamWriter's default UTF-8 encoding, without a BOM. A null
                    // Value writes nothing and leaves an empty file with status "0".
                    tw.Write(input.Value);
                }

                status = "0";
            }
            catch (Exception ex)
            {
            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpPost]
        public IHttpActionResult eLog([FromBody] InputData input)
        {
            String status = "1";
            // Putting in Application Directory

            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            // This call runs before the try, so a null Dir throws out of the action instead of
            // producing "1". A Dir that escapes the executable's folder gives null, and
            // CreateDirectory(null) then throws inside the try.
            var dataFolder = PathInFolder(executaingPath, input.Dir);

            try
            {
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }

                // The caller chooses both the subfolder and the file name. Files written with Dir
                // "eLog" are the ones GetPendingDataToPost later returns.
                var sFile = PathInFolder(dataFolder, input.FileName);

                if (!File.Exists(sFile))
                {
                    File.Create(sFile).Dispose();
                }

                using (TextWriter tw = new StreamWriter(sFile))
                {
                    tw.Write(input.FileData);
                }

                status = "0";
            }
            catch (Exception ex)
            {
            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpPost]
        public IHttpActionResult DeleteElog([FromBody] InputData input)
        {
            String status = "1";
            
            // Putting in Application Directory
            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            var dataFolder = PathInFolder(executaingPath, input.Dir);

            try
            {
                if (Directory.Exists(dataFolder))
                {
                    var sFile = PathInFolder(dataFolder, input.FileName);

                    if (File.Exists(sFile))
                    {
                        // Clearing the attributes first lets File.Delete remove a read-only file,
                        // which it would otherwise reject.
                        File.SetAttributes(sFile, FileAttributes.Normal);
                        File.Delete(sFile);
                    }
                }

                // A missing folder or file still counts as success, so "0" means the file is
                // absent afterwards, not that something was deleted.
                status = "0";
            }
            catch (Exception ex)
            {
            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpPost]
        public IHttpActionResult GetData([FromBody] string input)
        {
            string serialData = string.Empty;

            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            var dataFolder = Path.Combine(executaingPath, "Data");

            try
            {
                if (Directory.Exists(dataFolder))
                {
                    // A missing folder, a missing file, or a name that escapes the folder (null
                    // path, for which File.Exists is false) all return an empty string, just as an
                    // empty stored value does.
                    var sFile = PathInFolder(dataFolder, input);

                    if (File.Exists(sFile))
                    {
                        serialData = File.ReadAllText(sFile);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, serialData);
        }

        [HttpPost]
        public IHttpActionResult DeleteKeys([FromBody] string input)
        {
            String status = "1";
            // Putting in Application Directory
            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            var dataFolder = Path.Combine(executaingPath, "Data");

            try
            {
                // Null or empty input keeps status "1" and touches no file.
                if (!string.IsNullOrEmpty(input))
                {
                    // Names are '|'-separated, as in "a|b|c", and nothing checks that each file
                    // exists. If b is missing, SetAttributes throws: a stays deleted, c is never
                    // reached, and the status stays "1".
                    foreach (string str in input.Split('|'))
                    {
                        // A name that escapes the folder gives null here, and the loop ends in the
                        // same way.
                        File.SetAttributes(PathInFolder(dataFolder, str), FileAttributes.Normal);
                        File.Delete(PathInFolder(dataFolder, str));
                    }
                    status = "0";
                }
            }
            catch
            {

            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpPost]
        public IHttpActionResult DeleteAllKeys()
        {
            String status = "1";
            // Putting in Application Directory
            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            var dataFolder = Path.Combine(executaingPath, "Data");

            try
            {
                // Only top-level files are removed; subfolders stay. The first file that cannot be
                // deleted stops the loop with status "1", while a missing folder reports "0".
                if (Directory.Exists(dataFolder))
                {
                    foreach (string str in Directory.GetFiles(dataFolder))
                    {
                        File.SetAttributes(str, FileAttributes.Normal);
                        File.Delete(str);
                    }
                }
                status = "0";
            }
            catch
            {

            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        /// <summary>
        /// The path of name in folder, or null when name leaves the folder (a parent directory or
        /// a rooted path). Backslashes count as separators, as on Windows and under MONO_IOMAP.
        /// </summary>
        private static string PathInFolder(string folder, string name)
        {
            // root always ends in exactly one separator, such as "C:\\app\\Data\\". A sibling such
            // as "C:\\app\\Data2\\x" therefore fails the prefix test.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The check uses the normalized full path, but the returned value is the plain Combine
            // of folder and name. For example, "sub\\k" passes and returns Data\\sub\\k, while
            // "..\\k" or "C:\\k" resolves outside and gives null. A null name throws.
            return Path.GetFullPath(Path.Combine(folder, name.Replace('\\', Path.DirectorySeparatorChar))).StartsWith(root) ? Path.Combine(folder, name) : null;
        }

        [HttpGet]
        public IHttpActionResult GetUniqueDeviceID()
        {
            string device_id = string.Empty;

            try
            {
                string hostName = "localhost";

                // Connects to the local CIMV2 namespace. Any failure, including a missing UUID
                // property, leaves the empty string.
                var scope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", hostName), null);
                scope.Connect();

                ObjectQuery q = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                ManagementObjectSearcher s = new ManagementObjectSearcher(scope, q);

                // If the query returns several rows, the UUID of the last one wins.
                foreach (ManagementObject mo in s.Get())
                {
                    device_id = mo["UUID"].ToString();
                }
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, device_id);
        }

        [HttpGet]
        public IHttpActionResult CaptureFingerPrintIFIS()
        {
            string finalResponse = string.Empty;
            string output = string.Empty;
            int timeOutInSec = 0;
            string isoTemplatePtr = string.Empty;
            string encrSessionKey = string.Empty;
            string skey = string.Empty;
            string pidmhac = string.Empty;
            string pidblock = string.Empty;

            StringBuilder outputContainer = new StringBuilder();

            try
            {
                // The detected type key selects the capture path below. "0", meaning nothing
                // matched, skips both branches.
                output = GetDeviceType();

                timeOutInSec = 3;

                // The certificate is read from cert\\ifis_server.crt beside the executable. A
                // missing or unreadable file throws here, before anything is appended, so the body
                // is an empty string.
                string certPath = Path.Combine(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "cert"), "ifis_server.crt");
                X509Certificate2 x509Certificate2 = new X509Certificate2(certPath);

                // ToXmlString(false) exports only the public parameters, and that XML is what the
                // helper receives as the encryption key.
                string key = x509Certificate2.PublicKey.Key.ToXmlString(false);

                // ci is the certificate's expiry date as yyyyMMdd. GetExpirationDateString yields
                // a string in the current culture, which Convert.ToDateTime parses back using the
                // same culture.
                string ci = Convert.ToDateTime(x509Certificate2.GetExpirationDateString()).ToString("yyyyMMdd");

                ftrScanClass device = new ftrScanClass();

                // These four keys take the enroll path and "4" takes the template path. Any other
                // key, or a failed EnrollFP, leaves skey, hmac and pid empty while ci is still
                // filled, giving {"ci":"...","skey":"","hmac":"","pid":""}.
                if (output == "1" || output == "3" || output == "6" || output == "8")
                {
                    device.SetFpDeviceType(Convert.ToInt32(output));
                    device.SetMaxEnrollRetries(timeOutInSec);
                    bool result = device.EnrollFP(1, 2);
                    if (result)
                    {
                        isoTemplatePtr = device.GetIsoTemplate(1);
                        // The return value is discarded. The session key, HMAC and PID block are
                        // then read from the same helper instance in this order.
                        device.GetEncryptedFPTemplate(isoTemplatePtr, key);
                        encrSessionKey = device.GetEncryptedSessionKey();
                        pidmhac = device.GetEncryptedPid();
                        pidblock = device.GetEncryptedPidBlock();
                    }
                }
                else if (output == "4")
                {
                    // This path takes the template straight from GetFpTemplateFromMarpho, with no
                    // enroll step or success check, then follows the same encryption sequence.
                    isoTemplatePtr = device.GetFpTemplateFromMarpho();
                    device.GetEncryptedFPTemplate(isoTemplatePtr, key);
                    encrSessionKey = device.GetEncryptedSessionKey();
                    pidmhac = device.GetEncryptedPid();
                    pidblock = device.GetEncryptedPidBlock();
                }

                // The JSON is assembled by concatenation without escaping, so each value is
                // inserted verbatim between quotes.
                outputContainer.Append("{\"ci\":\"" + ci + "\",");
                outputContainer.Append("\"skey\":\"" + encrSessionKey + "\",");
                outputContainer.Append("\"hmac\":\"" + pidmhac + "\",");
                outputContainer.Append("\"pid\":\"" + pidblock + "\"}");

            }
            catch
            {

            }

            return Content(System.Net.HttpStatusCode.OK, outputContainer.ToString());
        }

        /// <summary>
        /// Keys are the type codes that GetDeviceType returns, and a value containing '|' lists
        /// alternative VID,PID pairs for the same type. Each call allocates a new table and assigns
        /// it to the shared static field.
        /// </summary>
        public static void FillHashTableWithVIDPID()
        {
            hashtable = new Hashtable();
            hashtable.Add("1", "1491,0088");
            hashtable.Add("2", "2C0F,1005|04B4,1005");
            hashtable.Add("3", "1E25,2140");
            hashtable.Add("4", "079B,0047|225D,000A");
            hashtable.Add("5", "147E,2016");
            hashtable.Add("6", "05BA,000B");
            hashtable.Add("7", "1162,2000");
        }

        /// <summary>
        /// Same format as FillHashTableWithVIDPID with a separate key set, read by
        /// GetDeviceType_RuPay. It overwrites the same static field.
        /// </summary>
        public static void FillHashTableWithVIDPID_RuPay()
        {
            hashtable = new Hashtable();
            hashtable.Add("1", "1234,0101");
            hashtable.Add("2", "0483,5740");
            hashtable.Add("3", "0525,A4A7");
            hashtable.Add("4", "11CA,0220");
        }

        /// <summary>
        /// Returns the key of the first table entry whose VID,PID pair matches a connected USB
        /// device, or "0" if none does. Hashtable enumeration follows neither insertion nor key
        /// order, so with devices of two types attached, the chosen key depends on that order.
        /// </summary>
        public static string GetDeviceType()
        {
            var output = "0";
            FillHashTableWithVIDPID();

            var usbDevices = GeConnectedUSBDevices();

            //Get all the VID and PID of devices attached to USB.
            foreach (DictionaryEntry de in hashtable)
            {
                // Once output is set, the outer loop stops. The same test after each inner loop
                // carries the break out through the nested foreach levels.
                if (!string.IsNullOrEmpty(output) && output != "0")
                    break;
                // Multile VDP PID combination
                if (de.Value.ToString().Contains("|"))
                {
                    // For a value like "A,B|C,D", each pair is tried in turn, so a device matching
                    // C,D still yields this entry's key.
                    foreach (string val in de.Value.ToString().Split('|'))
                    {
                        string[] listOfVIDPIDValues = val.Split(',');
                        foreach (UsbDevice usbDevice in usbDevices)
                        {
                            // String equality is ordinal and case-sensitive, so the table's hex
                            // text must match usbDevice.VID and PID character for character.
                            if (usbDevice.VID == listOfVIDPIDValues[0] && usbDevice.PID == listOfVIDPIDValues[1])
                            {
                                output = de.Key.ToString();
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(output) && output != "0")
                            break;
                    }
                }
                else
                {
                    string[] listOfVIDPIDValues = de.Value.ToString().Split(',');
                    foreach (UsbDevice usbDevice in usbDevices)
                    {
                        if (usbDevice.VID == listOfVIDPIDValues[0] && usbDevice.PID == listOfVIDPIDValues[1])
                        {
                            output = de.Key.ToString();
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(output) && output != "0")
                        break;
                }
            }

            return output;
        }

        /// <summary>
        /// Performs the same scan as GetDeviceType and differs only in the table it fills first.
        /// </summary>
        public static string GetDeviceType_RuPay()
        {
            var output = "0";
            FillHashTableWithVIDPID_RuPay();

            var usbDevices = GeConnectedUSBDevices();

            //Get all the VID and PID of devices attached to USB.
            foreach (DictionaryEntry de in hashtable)
            {
                if (!string.IsNullOrEmpty(output) && output != "0")
                    break;
                // Multile VDP PID combination
                if (de.Value.ToString().Contains("|"))
                {
                    foreach (string val in de.Value.ToString().Split('|'))
                    {
                        string[] listOfVIDPIDValues = val.Split(',');
                        foreach (UsbDevice usbDevice in usbDevices)
                        {
                            if (usbDevice.VID == listOfVIDPIDValues[0] && usbDevice.PID == listOfVIDPIDValues[1])
                            {
                                output = de.Key.ToString();
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(output) && output != "0")
                            break;
                    }
                }
                else
                {
                    string[] listOfVIDPIDValues = de.Value.ToString().Split(',');
                    foreach (UsbDevice usbDevice in usbDevices)
                    {
                        if (usbDevice.VID == listOfVIDPIDValues[0] && usbDevice.PID == listOfVIDPIDValues[1])
                        {
                            output = de.Key.ToString();
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(output) && output != "0")
                        break;
                }
            }

            return output;
        }

        [HttpGet]
        public IHttpActionResult RuPayTest()
        {
            string finalResponse = string.Empty;
            string output = string.Empty;

            StringBuilder outputContainer = new StringBuilder();

            try
            {
                // Returns the raw type key, or "0" when no listed device is attached. An exception
                // leaves the body empty.
                output = GetDeviceType_RuPay();
            }
            catch
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult IsPinpadDeviceConnected()
        {
            bool output = false;
            string deviceType = string.Empty;

            StringBuilder outputContainer = new StringBuilder();

            try
            {
                deviceType = GetDeviceType_RuPay();
                // Any key other than "0" counts as connected. A WMI failure reports false.
                if (!string.IsNullOrEmpty(deviceType) && deviceType != "0")
                    output = true;
            }
            catch
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        private static List<UsbDevice> GeConnectedUSBDevices()
        {
            ManagementObjectCollection collection;
            // LIKE "USB%" keeps only PnP entities whose DeviceID begins with USB.
            using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity where DeviceID Like ""USB%"""))
                collection = searcher.Get();

            var val = collection.Cast<ManagementBaseObject>().Select(device => new UsbDevice(
                                (string)device.GetPropertyValue("DeviceID"),
                                (string)device.GetPropertyValue("Description"))).ToList();

            List<UsbDevice> usbDevices = new List<UsbDevice>();
            // Each entity is wrapped from its DeviceID and Description strings, and the
            // device-type scans compare the VID and PID that UsbDevice exposes.
            foreach (var device in collection)
            {
                usbDevices.Add(new UsbDevice((string)device.GetPropertyValue("DeviceID"), (string)device.GetPropertyValue("Description")));
            }

            // Disposing the collection after the loop releases the WMI objects it holds.
            collection.Dispose();
            return usbDevices;
        }

        /// <summary>
        /// Runs the same WMI UUID query as GetUniqueDeviceID but returns a plain string, used as
        /// the key for the fistackid file.
        /// </summary>
        public string GetUniqueID()
        {
            string device_id = string.Empty;

            try
            {
                string hostName = "localhost";

                var scope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", hostName), null);
                scope.Connect();

                ObjectQuery q = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                ManagementObjectSearcher s = new ManagementObjectSearcher(scope, q);

                foreach (ManagementObject mo in s.Get())
                {
                    device_id = mo["UUID"].ToString();
                }
            }
            catch (Exception ex)
            {

            }
            return device_id;
        }

        [HttpPost]
        public IHttpActionResult StoreFIStackID([FromBody] string inputGUID)
        {
            string status = "1";
            // The machine UUID is the 3DES key, so the stored value can be read back only where
            // GetUniqueID returns the same UUID.
            string unqiueID = GetUniqueID();
            string encrData = string.Empty;

            // Null or empty input writes nothing and returns "1".
            if (!string.IsNullOrEmpty(inputGUID))
            {
                encrData = Encrypt(inputGUID, unqiueID);
                // If Encrypt fails, it returns null; SaveFIKioskID then writes an empty file and
                // still reports "0".
                status = SaveFIKioskID(encrData);
            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpPost]
        public IHttpActionResult getRequestInfo1([FromBody] string input)
        {
            string output = string.Empty;
            
            // getRequestInfode1 builds an identical engine with the same passPhrase for the
            // reverse call.
            BCEngine bce = new BCEngine(new AesEngine(), Encoding.ASCII);
            bce.SetPadding(null);

            output = bce.EncryptStr(input, passPhrase);
            
            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult getRequestInfode1([FromBody] string input)
        {
            string output = string.Empty;

            BCEngine bce = new BCEngine(new AesEngine(), Encoding.ASCII);
            bce.SetPadding(null);

            output = bce.DecryptStr(input, passPhrase);

            return Content(System.Net.HttpStatusCode.OK, output);
        }
        [HttpGet]
        public IHttpActionResult GetFIStackID()
        {
            string output = string.Empty;
            string encrData = string.Empty;
            string decrData = string.Empty;
            string uniqueID = GetUniqueID();
            try
            {
                var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
                var dataFolder = Path.Combine(executaingPath, "Data");
                // Reads the file SaveFIKioskID writes. A missing or empty file returns an empty
                // string without calling Decrypt.
                var sFile = Path.Combine(dataFolder, "fistackid");
                if (File.Exists(sFile))
                {
                    encrData = File.ReadAllText(sFile);
                }

                // Decrypt returns null when the key differs or the data is corrupt, and that null
                // becomes the body.
                if (!string.IsNullOrEmpty(encrData))
                    decrData = Decrypt(encrData, uniqueID);

            }
            catch (Exception ex)
            {

            }
            return Content(System.Net.HttpStatusCode.OK, decrData);
        }
        #region SaveFIKioskID

        public string SaveFIKioskID(string encrData)
        {
            String status = "1";
            // Putting in Application Directory

            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            var dataFolder = Path.Combine(executaingPath, "Data");

            try
            {
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }

                var sFile = Path.Combine(dataFolder, "fistackid");

                if (!File.Exists(sFile))
                {
                    File.Create(sFile).Dispose();
                }

                // The truncating write replaces any previously stored ID.
                using (TextWriter tw = new StreamWriter(sFile))
                {
                    tw.Write(encrData);
                }

                status = "0";
            }
            catch (Exception ex)
            {
            }

            return status;
        }

        #endregion

        [HttpGet]
        public IHttpActionResult GetMACList()
        {
            StringBuilder stringBuilder = null;
            var temp = 0;

            // Builds a JSON array by hand, one object per kept adapter, as in
            // [{"MAC1":"..."},{"MAC2":"..."}]. Adapters whose physical address prints as empty are
            // skipped, and when none remain the body is "[]".
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (!string.IsNullOrEmpty(nic.GetPhysicalAddress().ToString()))
                {
                    if (stringBuilder == null)
                    {
                        stringBuilder = new StringBuilder("[");
                        stringBuilder.Append("{\"" + "MAC" + (temp + 1).ToString() + "\":\"" + nic.GetPhysicalAddress().ToString() + "\"}");
                    }
                    else
                    {
                        stringBuilder.Append(",{\"" + "MAC" + (temp + 1).ToString() + "\":\"" + nic.GetPhysicalAddress().ToString() + "\"}");
                    }
                    // temp counts only kept adapters, so the MAC numbering has no gaps when some
                    // adapters are skipped.
                    temp++;
                }                
            }

            return Content(System.Net.HttpStatusCode.OK, stringBuilder == null ? "[]" : stringBuilder.Append("]").ToString());
        }
        
        [HttpPost]
        public IHttpActionResult getRequestInfo([FromBody] string input)
        {
            string output = string.Empty;
            // Encrypt1 returns an empty string on failure; a null body, for example, makes
            // GetBytes throw inside it. Empty plaintext still produces a full padded block.
            output = Encrypt1(input, passPhrase);
            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult getRequestInfoDe([FromBody] string input)
        {
            string output = string.Empty;

            // Decrypt1 returns null for input that is not valid Base64 or cannot be decrypted
            // under passPhrase.
            output = Decrypt1(input, passPhrase);

            return Content(System.Net.HttpStatusCode.OK, output);
        }


        /// <summary>
        /// Derives a key from passPhrase with PasswordDeriveBytes (SHA256, fixed salt, 2
        /// iterations), then encrypts the UTF-8 text with Rijndael in CBC mode under a fixed
        /// 16-byte IV. RijndaelManaged's default 128-bit block and PKCS7 padding round the output
        /// up to whole 16-byte blocks, so 5 bytes of text become 16 bytes and 24 Base64 characters.
        /// Decrypt1 must use the same salt, hash, iterations, IV and key size.
        /// </summary>
        public static string Encrypt1(string plainText, string passPhrase)
        {
            string saltValue = "s@1tValue";        // can be any string
            string hashAlgorithm = "SHA256";
            int passwordIterations = 2;                  // can be any number
            string initVector = "@1B2c3D4e5F6g7H8"; // must be 16 bytes
            int keySize = 256;                // can be 192 or 128

            string result = string.Empty;

            try
            {
                byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
                byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
                // 256 / 8 = 32 bytes, a 256-bit key. Decrypt1 must derive the same length or
                // decryption fails.
                byte[] keyBytes = password.GetBytes(keySize / 8);
                var rijndaelManaged = new RijndaelManaged { Mode = CipherMode.CBC };
                ICryptoTransform cryptoTransform = rijndaelManaged.CreateEncryptor(keyBytes, initVectorBytes);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // FlushFinalBlock writes the padded last block. Without it, memoryStream would
                // lack the final block.
                cryptoStream.FlushFinalBlock();
                byte[] cipherTextBytes = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                result= Convert.ToBase64String(cipherTextBytes);
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Decrypts a Base64 encoded text string (in-place).
        /// </summary>
        /// <param name="Text">A Base64 encoded string to decrypt.</param>
        /// <returns>A string, as a result of decryption.</returns>
        public static string Decrypt1(string Text, string passPhrase)
        {
            try
            {
                string saltValue = "s@1tValue";     // can be any string
                string hashAlgorithm = "SHA256";
                int passwordIterations = 2;               // can be any number                      
                string initVector = "@1B2c3D4e5F6g7H8"; // must be 16 bytes
                int keySize = 256;                // can be 192 or 128

                byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
                byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
                var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
                byte[] keyBytes = password.GetBytes(keySize / 8);
                // Text that is not valid Base64 throws FormatException here, and the catch returns
                // null.
                byte[] cipherTextBytes = Convert.FromBase64String(Text);
                var rijndaelManaged = new RijndaelManaged { Mode = CipherMode.CBC };
                ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor(keyBytes, initVectorBytes);
                MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read);
                // Plaintext is never longer than its ciphertext, so this buffer always fits.
                // decryptedByteCount limits the decoded string to the bytes actually produced.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                memoryStream.Close();
                cryptoStream.Close();

                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            }
            catch
            {
                return null;
            }
        }

        public static string Encrypt(string source, string key)
        {
            var des = new TripleDESCryptoServiceProvider();
            try
            {
                // The key is the 16-byte MD5 of the UTF-8 key string, which TripleDES accepts as a
                // two-part key.
                des.Key = MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                des.IV = System.Text.Encoding.UTF8.GetBytes(initVector);
                des.Mode = CipherMode.CBC;

                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(source);

                var IVBase64 = Convert.ToBase64String(des.IV);

                // TransformFinalBlock applies the default PKCS7 padding to whole 8-byte blocks. A
                // 36-character GUID string therefore becomes 40 bytes and 56 Base64 characters.
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(buffer, 0, buffer.Length));
            }
            catch (Exception e)
            {
                Console.WriteLine(e + "\n\n" + e.StackTrace);
                // Failures are logged to the console and reported as null rather than thrown.
                return null;
            }
        }

        public static string Decrypt(string encodedText, string key)
        {
            var des = new TripleDESCryptoServiceProvider();
            try
            {
                des.Key = MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                des.IV = System.Text.Encoding.UTF8.GetBytes(initVector);
                des.Mode = CipherMode.CBC;
                byte[] buffer = Convert.FromBase64String(encodedText);

                // A wrong key or corrupted data normally fails the padding check and throws, which
                // the catch turns into null.
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
            }
            catch (Exception e)
            {
                Console.WriteLine(e + "\n\n" + e.StackTrace);
                return null;
            }
        }

        [HttpPost]
        public IHttpActionResult GetPOSPrinterComPortByDevice([FromBody] string deviceType)
        {
            string comPortName = string.Empty;

            var helper = new ftrScanClass();

            try
            {
                // Any exception leaves an empty port name, the same value as when no port was
                // found.
                comPortName = helper.GetExternalPrinterComPortByDevice(deviceType);
            }
            catch (Exception ex)
            {
                
            }

            return Content(System.Net.HttpStatusCode.OK, comPortName);
        }

        [HttpPost]
        public IHttpActionResult PrintImageInDapperprinter([FromBody] string deviceType)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            try
            {
                var comPortName = helper.GetExternalPrinterComPortByDevice(deviceType);
                // An empty port name throws in the SerialPort constructor, which sits before that
                // method's try. The exception reaches this catch and leaves output empty.
                output = PrintImageThermalPrinterInternal(comPortName);
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult PrintInputImageInPOSPrinter([FromBody] POSDeviceProps input)
        {
            string output = string.Empty;

            var helper = new ftrScanClass();

            try
            {
                // Here textToPrint carries Base64 image bytes rather than receipt text.
                var base64ImageData = input.textToPrint;
                var comPortName = helper.GetExternalPrinterComPortByDevice(input.printerDeviceType);
                output = PrintInImageThermalPrinterInternal(comPortName, base64ImageData);
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpPost]
        public IHttpActionResult PrintLogoAndReceiptInPOSPrinter([FromBody] POSDeviceProps input)
        {
            // Status codes: "1" means no port for the type, "2" means an exception here, and "4"
            // or "5" are passed up from the image step. Output starts at "0", so the type "5"
            // branch, which sets no status, reports success once Print returns.
            string output = "0";

            try
            {
                if (input.printerDeviceType == "3")
                {
                    // The using block disposes the helper even if printing throws. The logo is
                    // printed before the text.
                    using (EvoluteHelper _evHelper = new EvoluteHelper())
                    {
                        _evHelper.EvolutePrintImage();

                        output = _evHelper.EvolutePrintData(input.textToPrint);
                    }
                }
                else if (input.printerDeviceType == "5")
                {
                    // Loaded by relative name, so it resolves against the process's current
                    // directory. A missing file throws, and the catch returns "2".
                    Image logoImg = Image.FromFile("image_384x76.bmp");

                    var pp = new EverycomPrinterHelper(input.textToPrint, logoImg);

                    pp.Print();
                }
                else
                {
                    var helper = new ftrScanClass();
                    var printerPort = helper.GetExternalPrinterComPortByDevice(input.printerDeviceType);

                    // An empty port means no printer of this type was found.
                    if (!string.IsNullOrEmpty(printerPort))
                    {
                        string imgPrintStatus = string.Empty;
                        // Type "4" uses the raster path at 115200 baud; other types use the
                        // column-image path at 9600 baud.
                        if (input.printerDeviceType == "4")
                        {
                            imgPrintStatus = PrintImageThroughSerialPortV1(printerPort);
                        }
                        else
                        {
                            imgPrintStatus = PrintImageThermalPrinterInternal(printerPort);
                        }
                        
                        // The receipt text is sent only when the logo step returned "0". Otherwise
                        // that step's "4" or "5" is returned and no text is printed.
                        if (imgPrintStatus == "0")
                        {
                            output = helper.PrintReceiptInExternalPOSPrinter(input.textToPrint, printerPort);
                        }                        
                        else
                        {
                            output = imgPrintStatus;
                        }
                    }
                    else
                    {
                        output = "1"; // Device Not connected or Not Supported
                    }
                }
            }
            catch (Exception ex)
            {
                output = "2";
            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        public string PrintImageThermalPrinterInternal(string portName)
        {
            string status = "0";
            // Constructed outside the try, so an invalid port name throws to the caller instead of
            // producing a status.
            var printerPort = new SerialPort(portName, 9600);
            
            try
            {
                if(printerPort != null && printerPort.IsOpen)
                {
                    printerPort.Close();
                }

                try
                {
                    printerPort.Open();
                }
                catch
                {
                    // Returning here skips the outer catch. The port never opened, so nothing
                    // needs closing.
                    return "4"; // Typical error when Port is busy
                }

                if (printerPort.IsOpen)
                {
                    // PrintImageThroughSerialPort catches its own exceptions, so a missing image
                    // or failed write is only logged there and this method still returns "0".
                    PrintImageThroughSerialPort(printerPort, "image_384x76.bmp");
                    printerPort.Close();
                }
            }
            catch
            {
                if (printerPort.IsOpen)
                {
                    printerPort.Close();
                }

                status = "5";
            }          
   
            return status;
        }

        public string PrintInImageThermalPrinterInternal(string portName, string base64ImageData)
        {
            string status = "0";
            var printerPort = new SerialPort(portName, 9600);

            try
            {
                if (printerPort != null && printerPort.IsOpen)
                {
                    printerPort.Close();
                }

                try
                {
                    printerPort.Open();
                }
                catch
                {
                    return "4"; // Typical error when Port is busy
                }

                if (printerPort.IsOpen)
                {
                    // The image is saved beside the entry assembly, but
                    // PrintImageThroughSerialPort opens "InputImage.bmp" by relative name, which
                    // resolves against the current directory. Invalid Base64 throws here and
                    // yields "5".
                    SaveImage(base64ImageData);
                    PrintImageThroughSerialPort(printerPort, "InputImage.bmp");
                    printerPort.Close();
                }
            }
            catch
            {
                if (printerPort.IsOpen)
                {
                    printerPort.Close();
                }

                status = "5";
            }

            return status;
        }

        public void SaveImage(string base64ImageData)
        {
            var executingPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var filename = Path.Combine(executingPath, "InputImage.bmp");

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            // Invalid Base64 throws here after any earlier image has already been deleted, so no
            // InputImage.bmp remains.
            byte[] imageBytes = Convert.FromBase64String(base64ImageData);
            File.WriteAllBytes(filename, imageBytes);
        }

        [HttpGet]
        public IHttpActionResult GetAppVersion()
        {
            string output = string.Empty;

            try
            {
                // The version of the assembly containing this controller, in four-part
                // major.minor.build.revision form.
                output = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult GetPendingDataToPost()
        {
            string output = string.Empty;

            var executaingPath = Path.GetDirectoryName(Application.ExecutablePath);
            // Returns what eLog wrote when called with Dir "eLog". Each top-level file becomes one
            // {fName, fContent} entry.
            var dataFolder = Path.Combine(executaingPath, "eLog");

            try
            {
                if (Directory.Exists(dataFolder))
                {
                    var dir = new DirectoryInfo(dataFolder);

                    FileInfo[] eLogs = dir.GetFiles();
                    List<PostDataResponse> responses = null;

                    foreach (var file in eLogs)
                    {
                        PostDataResponse res = new PostDataResponse();
                        res.fName = file.Name;
                        res.fContent = File.ReadAllText(file.FullName);

                        if (responses == null)
                        {
                            responses = new List<PostDataResponse>();
                        }
                        responses.Add(res);
                    }

                    // A missing folder or no files leaves an empty string, not "[]". A single
                    // unreadable file sends control to the catch and discards every entry gathered
                    // so far.
                    if (responses != null)
                    {
                        output = JsonConvert.SerializeObject(responses);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }



        [HttpPost]
        public IHttpActionResult GetOtpEncrData([FromBody] string input)
        {
            string output = string.Empty;
            try
            {
                var device = new ftrScanClass();

                // Initializer members run in source order. GetEncryptedOTP is therefore called on
                // this instance before the session key, PID, PID block and ci are read from it.
                var res = new OtpDataResponse
                {
                    encryptedData = device.GetEncryptedOTP(input),
                    encryptedsessionKey = device.GetEncryptedSessionKey(),
                    encryptedPid = device.GetEncryptedPid(),
                    encryptedPidBlock = device.GetEncryptedPidBlock(),
                    ci = device.GetCi()
                };
                // Serialized with Newtonsoft defaults, so property names appear exactly as
                // declared in OtpDataResponse.
                output = JsonConvert.SerializeObject(res);
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }
        /// <summary>
        /// Prints the image between two line feeds through ThermalDotNet's ThermalPrinter, wrapped
        /// around the already-open port that the caller passes in.
        /// </summary>
        public void PrintThroughThermalDotnetLib(SerialPort printerPort, string imgFilename)
        {
            ThermalPrinter printer = new ThermalPrinter(printerPort, 2, 180, 2);
           
            Bitmap logoimage = new Bitmap(imgFilename);

            printer.LineFeed();
            printer.PrintImage(logoimage);
            printer.LineFeed();
        }

        public void PrintImageThroughSerialPort(SerialPort serialPort, string imagePath)
        {
            try
            {
                // The target dot width that GetLogo scales the image to.
                var printWidth = 380;

                byte[] logo = GetLogo(imagePath, printWidth);
                // When the file is missing, GetLogo returns null, and Write throws
                // ArgumentNullException, which the catch below only logs.
                serialPort.Write(logo, 0, logo.Length);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Builds an ESC/POS column bit-image stream. ESC @ resets the printer and ESC 3 24 sets
        /// 24-dot line spacing so stripes meet without gaps. Each 24-row stripe is then sent as ESC
        /// * 33 with the width and 3 bytes per column, followed by a line feed. Returns null, not
        /// an empty array, when the file does not exist.
        /// </summary>
        public static byte[] GetLogo(String LogoPath, int printWidth)
        {
            List<byte> bytesToSend = new List<byte>();

            if (!File.Exists(LogoPath))
            {
                return null;
            }

            BitmapData bitmapData = GetBitmapData(LogoPath, printWidth);

            BitArray dots = bitmapData.Dots;
            // On little-endian hosts, width[0] is the low byte and width[1] the high byte; for
            // example, 380 = 0x017C gives 0x7C then 0x01.
            Byte[] width = BitConverter.GetBytes(bitmapData.Width);

            Int32 offset = 0;
            bytesToSend.Add(Convert.ToByte(Convert.ToChar(0x1B)));
            bytesToSend.Add(Convert.ToByte('@'));
            bytesToSend.Add(Convert.ToByte(Convert.ToChar(0x1B)));
            bytesToSend.Add(Convert.ToByte('3'));
            bytesToSend.Add(Convert.ToByte((char)24));

            // For a 760x152 source scaled to 380 wide, the height becomes 76. offset then takes 0,
            // 24, 48 and 72, giving four stripes of 380 × 3 = 1140 data bytes each. The last
            // stripe covers rows 72 to 95, and rows 76 onward fall past dots.Length and print
            // blank.
            while (offset < bitmapData.Height)
            {
                bytesToSend.Add(Convert.ToByte(Convert.ToChar(0x1B)));
                bytesToSend.Add(Convert.ToByte('*'));         // bit-image mode
                bytesToSend.Add(Convert.ToByte((char)33));    // 24-dot double-density
                bytesToSend.Add(width[0]);  // width low byte
                bytesToSend.Add(width[1]);  // width high byte

                for (int x = 0; x < bitmapData.Width; ++x)
                {
                    for (int k = 0; k < 3; ++k)
                    {
                        Byte slice = 0;
                        for (int b = 0; b < 8; ++b)
                        {
                            // offset is a multiple of 24, so offset / 8 is the stripe's first
                            // 8-row group and k selects one of its three groups. For example,
                            // offset 24, k 1, b 0 gives row 32.
                            int y = (((offset / 8) + k) * 8) + b;
                            // Calculate the location of the pixel we want in the bit array.
                            // It'll be at (y * width) + x.
                            int i = (y * bitmapData.Width) + x;

                            // If the image is shorter than 24 dots, pad with zero.
                            bool v = false;
                            if (i < dots.Length)
                            {
                                v = dots[i];
                            }
                            // The top dot of each 8-dot group goes in the most significant bit, as
                            // the 24-dot column format expects.
                            slice |= (byte)((v ? 1 : 0) << (7 - b));
                        }

                        bytesToSend.Add(slice);
                    }
                }
                offset += 24;
                // The line feed prints the stripe and advances the paper by the 24 dots set
                // earlier.
                bytesToSend.Add(Convert.ToByte((char)10));
            }
            // Restore the line spacing to the default of 30 dots.
            bytesToSend.Add(Convert.ToByte((char)27));
            bytesToSend.Add(Convert.ToByte((char)51));
            bytesToSend.Add(Convert.ToByte((char)30));

            return bytesToSend.ToArray();
        }
        private static BitmapData GetBitmapData(String bmpFileName, int width)
        {
            using (var bitmap = (Bitmap)Image.FromFile(bmpFileName))
            {
                // Pixels with luminance below this value become printed dots.
                var threshold = 127;
                var index = 0;
                // One ratio scales both axes, so the aspect ratio is kept, and sources narrower
                // than width are enlarged. For example, 760x152 with width 380 gives ratio 0.5 and
                // a 380x76 dot grid.
                var ratio = (double)width / bitmap.Width;
                var newHeight = (int)(bitmap.Height * ratio);
                var newWidth = (int)(bitmap.Width * ratio);
                var dots = new BitArray(newWidth * newHeight);

                for (var y = 0; y < newHeight; y++)
                {
                    for (var x = 0; x < newWidth; x++)
                    {
                        // Nearest-neighbour sampling: each target dot takes the source pixel it
                        // maps back to, truncated toward zero, so oldX and oldY stay inside the
                        // bitmap.
                        var oldX = (int)(x / ratio);
                        var oldY = (int)(y / ratio);
                        var color = bitmap.GetPixel(oldX, oldY);
                        // Weighted luminance of R, G and B with factors 0.3, 0.59 and 0.11. Alpha
                        // is ignored, so transparent pixels are judged by their colour channels.
                        var luminance = (int)(color.R * 0.3 + color.G * 0.59 + color.B * 0.11);
                        // Dots are stored row by row at index y * newWidth + x, the layout GetLogo
                        // reads back as (y * Width) + x.
                        dots[index] = luminance < threshold;
                        index++;
                    }
                }

                // Height and Width repeat the newHeight and newWidth arithmetic, so they match the
                // dots array.
                return new BitmapData
                {
                    Dots = dots,
                    Height = (int)(bitmap.Height * ratio),
                    Width = (int)(bitmap.Width * ratio)
                };
            }
        }

        [HttpPost]
        public IHttpActionResult Speak([FromBody] SpeakReqInput input)
        {
            String status = "1";
            try
            {
                var synth = new SpeechSynthesizer();
                synth.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Adult);
                // Volume accepts 0 to 100 and Rate -10 to 10. A value outside those ranges throws,
                // and the status stays "1".
                synth.Volume = input.volume;
                synth.Rate = input.rate;
                // SpeakAsync returns immediately, so "0" means the speech was queued, not that it
                // finished.
                synth.SpeakAsync(input.textToSpeak);
                status = "0";
            }
            catch (Exception ex)
            {
            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpPost]
        public IHttpActionResult PlayKioskVoice([FromBody] SpeakReqInputs input)
        {
            string status = "0";

            var helper = new ftrScanClass();

            try
            {
                // The helper's status replaces the default. An exception keeps "0", the same value
                // as success.
                status = helper.PlayVoice(input.textToSpeak, input.lang);
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, status);
        }

        [HttpGet]
        public IHttpActionResult TestEvoluteFalcon()
        {
            string output = string.Empty;

            // Prints the logo and then a fixed sample receipt, and returns an empty body whatever
            // the print result.
            using (EvoluteHelper _evHelper = new EvoluteHelper())
            {
                _evHelper.EvolutePrintImage();

                string textToPrint = "             Deposit Receipt                                                        Date:25-07-2024              Time:12:23:56" +
                    "Name: Rohan Examplesen                    TerminalID: 89012389423                   Cust. Ac No.: 120020120212000145          Cust. Name: Anita Examplekumari           " +
                    "STAN: 129032                              RRN: 904845654629                         Auth Code: 0924394034                     Transaction Status: Success(00)           " +
                    "Transaction Amount: Rs.200                Account Balance: Rs. 35200                ------------------------------------------\n";

                output = "";

                _evHelper.EvolutePrintData(textToPrint);
            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        [HttpGet]
        public IHttpActionResult GetGeoCoordinate()
        {
            string output  = string.Empty;
            
            // Blocks the request for up to about ten seconds while the watcher waits for a fix.
            GeoCoordinate coord = GetGeoCoordinates();

            if (coord != null)
            {
                // The format is latitude|longitude|accuracy in metres. ToString uses the current
                // culture, so the decimal separator follows the machine's settings.
                output = coord.Latitude.ToString() + "|" + coord.Longitude.ToString() + "|" + coord.HorizontalAccuracy.ToString();
            }
            else
            {
                Console.WriteLine("Unable to fetch geocoordinates. Make sure location services are enabled and GPS hardware is present.");
            }

            return Content(System.Net.HttpStatusCode.OK, output);
        }

        private static GeoCoordinate GetGeoCoordinates()
        {
            GeoCoordinateWatcher watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            watcher.Start();

            // Wait for the first valid location
            Console.WriteLine("Waiting for location data...");
            int timeOut = 10;
            // Polls Status once a second, at most 10 times.
            while (watcher.Status != GeoPositionStatus.Ready && timeOut > 0)
            {
                System.Threading.Thread.Sleep(1000);
                timeOut--;
            }
            
            // Ready alone is not enough: the location must also be known. Otherwise the result is
            // null, the default for the GeoCoordinate class, and the caller returns an empty
            // string.
            if (watcher.Status == GeoPositionStatus.Ready && watcher.Position.Location != null && !watcher.Position.Location.IsUnknown)
            {
                return watcher.Position.Location;
            }

            return default(GeoCoordinate);
        }

        /// <summary>
        /// Opens the port at 115200 baud, 8 data bits, no parity, 1 stop bit, with DTR and RTS
        /// raised and 10-second timeouts. An open failure is only logged, leaving serialPort
        /// assigned but closed, so the caller's Write then throws.
        /// </summary>
        static void InitializeSerialPort(string comPortName, ref SerialPort serialPort)
        {
            try
            {
                serialPort = new SerialPort
                {
                    PortName = comPortName,
                    BaudRate = 115200,
                    Parity = Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Handshake = Handshake.None,
                    DtrEnable = true,
                    RtsEnable = true,
                    ReadTimeout = 10000,
                    WriteTimeout = 10000
                };

                serialPort.Open();
                Console.WriteLine("Connected to " + comPortName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error opening COM port: " + ex.Message);
            }
        }

        public static string PrintImageThroughSerialPortV1(string comport)
        {
            SerialPort serialPort = null;
            InitializeSerialPort(comport, ref serialPort);

            string status = "0";
            try
            {
                int printWidth = 380;
                // GetLogoForPrint throws unless the file is 24bpp RGB. That exception, like a
                // write on a port that failed to open, is caught below and gives "5".
                byte[] logo = GetLogoForPrint("image_384x76.bmp", printWidth);

                serialPort.Write(logo, 0, logo.Length);
                // Close runs only after this fixed 4-second pause, so every print through this
                // path takes at least that long.
                Thread.Sleep(4000);
                serialPort.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                serialPort.Close();
                status = "5";
            }

            return status;
        }


        /// <summary>
        /// Packs the whole bitmap, unscaled, into one GS v 0 raster command. It writes 0x1D 0x76
        /// 0x30 and mode 0, then the width in bytes and height in dots as low/high byte pairs, then
        /// rows of 1-bit pixels with the leftmost pixel in the high bit.
        /// </summary>
        public static byte[] GetLogoForPrint(string imagePath, int width)
        {
            using (Bitmap bmp = new Bitmap(imagePath))
            {
                if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                {
                    throw new ArgumentException("Image must be a 24-bit BMP file.");
                }

                int imageWidth = bmp.Width;
                int imageHeight = bmp.Height;

                // Rows are padded to whole bytes: 384 pixels give 48 bytes, and 380 gives (380 +
                // 7) / 8 = 48 with the last 4 bits left zero.
                int bytesPerRow = (imageWidth + 7) / 8; // Each pixel is 1 bit, so 8 pixels per byte

                // Prepare the ESC/POS command for printing the image
                byte nL = (byte)(bytesPerRow & 0xFF); // LSB of width in bytes
                byte nH = (byte)((bytesPerRow >> 8) & 0xFF); // MSB of width in bytes
                // For a 384x76 image, the header is nL 48, nH 0, yL 76, yH 0, followed by 76 × 48
                // = 3648 data bytes.
                byte yL = (byte)(imageHeight & 0xFF); // LSB of height in pixels
                byte yH = (byte)((imageHeight >> 8) & 0xFF); // MSB of height in pixels

                // Prepare image data
                byte[] imageData = new byte[imageHeight * bytesPerRow];

                for (int y = 0; y < imageHeight; y++)
                {
                    for (int x = 0; x < imageWidth; x++)
                    {
                        Color pixel = bmp.GetPixel(x, y);
                        // A plain average of R, G and B below 128 counts as black, unlike
                        // GetBitmapData's weighted luminance with threshold 127.
                        bool isBlackPixel = (pixel.R + pixel.G + pixel.B) / 3 < 128; // Simple threshold for black

                        if (isBlackPixel)
                        {
                            int byteIndex = y * bytesPerRow + x / 8;
                            int bitIndex = 7 - (x % 8);

                            imageData[byteIndex] |= (byte)(1 << bitIndex);
                        }
                    }
                }

                // Create the final command
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte(0x1D);
                    ms.WriteByte(0x76);
                    ms.WriteByte(0x30);
                    ms.WriteByte(0x00); // Normal mode
                    ms.WriteByte(nL);
                    ms.WriteByte(nH);
                    ms.WriteByte(yL);
                    ms.WriteByte(yH);
                    ms.Write(imageData, 0, imageData.Length);

                    return ms.ToArray();
                }
            }
        }

        [HttpGet]
        public IHttpActionResult GetBluetoothGeoData()
        {
            string gpsData = string.Empty;
            string locationLongLati = string.Empty;
            try
            {
                // Connects to the local pipe named CommandPipe, which GetFacePidData also uses. A
                // connection timeout throws, and the catch returns an empty string.
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "CommandPipe", PipeDirection.InOut))
                {
                    System.Console.WriteLine("Connecting to pipe...");
                    // Waits for the pipe as long as the bridge waits for a GPS reply.
                    pipeClient.Connect(12000);
                    System.Console.WriteLine("Connected.");

                    // 1. Construct command
                    byte[] tag = System.Text.Encoding.UTF8.GetBytes("001");
                    string command = "GPSDATA";
                    byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(command);
                    int lengthValue = valueBytes.Length;

                    // Convert length to a fixed-size 5-byte ASCII string
                    byte[] frame = new byte[8 + lengthValue];
                    // Frame layout is a 3-byte tag, 5 ASCII digits of payload length, then the
                    // payload. For example, "001" + "00007" + "GPSDATA" makes 15 bytes.
                    string lengthString = lengthValue.ToString("D5"); // "D5" = ensures 5 digits, zero-padded
                    byte[] asciiLength = Encoding.ASCII.GetBytes(lengthString);

                    // Copy the 3-byte tag into the first 3 bytes
                    Array.Copy(tag, 0, frame, 0, 3);

                    // Copy the 5-byte ASCII length into the next 5 bytes
                    Array.Copy(asciiLength, 0, frame, 3, 5);

                    Array.Copy(valueBytes, 0, frame, 8, lengthValue);

                    // 2. Write command to pipe
                    pipeClient.Write(frame, 0, frame.Length);
                    // Flushing pushes the whole frame out before this side blocks reading the
                    // reply.
                    pipeClient.Flush();

                    System.Console.WriteLine("Sent command:" + command);


                    // 3.1 Read response
                    byte[] header = new byte[8];
                    int offset = 0;
                    // A pipe read may return fewer bytes than requested, so this loops until the
                    // 8-byte header is complete. A read of 0 means the server closed the pipe.
                    while (offset < 8)
                    {
                        int read = pipeClient.Read(header, offset, 8 - offset);
                        if (read == 0)
                            throw new System.IO.IOException("Pipe closed by server.");
                        offset += read;
                    }

                    // Extract the first 3 bytes (tag)
                    byte[] retTag = new byte[3];
                    Array.Copy(header, 0, retTag, 0, 3);

                    // Extract the next 5 bytes (length) as ASCII
                    byte[] lenBytes = new byte[5];
                    // These 5 bytes are parsed as a decimal length. Non-digit content makes
                    // int.Parse throw, and the catch returns an empty string.
                    Array.Copy(header, 3, lenBytes, 0, 5);

                    // Convert ASCII bytes to a string and then to an integer
                    int length = int.Parse(System.Text.Encoding.ASCII.GetString(lenBytes));


                    // 3.2 If there's a value part, read it
                    if (length > 0)
                    {
                        // A zero-length reply skips this block and leaves gpsData empty. Otherwise
                        // the payload is read in a loop for the same reason as the header.
                        byte[] valueBuf = new byte[length];
                        int valOffset = 0;
                        while (valOffset < length)
                        {
                            int read = pipeClient.Read(valueBuf, valOffset, length - valOffset);
                            if (read == 0)
                                throw new System.IO.IOException("Pipe closed by server.");
                            valOffset += read;
                        }
                        string retTagString = System.Text.Encoding.UTF8.GetString(retTag);

                        // The payload is decoded as UTF-8 and returned as is.
                        gpsData = System.Text.Encoding.UTF8.GetString(valueBuf);
                    }


                    // Disconnect
                    System.Console.WriteLine(string.Format(
                        "Received response: Tag=0x{0}, Length={1}, Value={2}",
                        retTag, length, gpsData
                        ));

                    System.Console.WriteLine("Disconnected from pipe.\n");
                }
            }
            catch (OperationCanceledException)
            {
                System.Console.WriteLine("Operation canceled.");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }

            return Content(System.Net.HttpStatusCode.OK, gpsData);
        }

        [HttpPost]
        public IHttpActionResult GetFacePidData([FromBody] string pidxml)
        {
            string response = string.Empty;
            string responseDecrypt = string.Empty;
            try
            {
                // Uses the same pipe and framing as GetBluetoothGeoData, and can hold the request
                // thread for up to 100 seconds while connecting.
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "CommandPipe", PipeDirection.InOut))
                {
                    System.Console.WriteLine("Connecting to pipe...");
                    // Waits for the pipe as long as the bridge waits for a face reply.
                    pipeClient.Connect(100000);
                    System.Console.WriteLine("Connected.");

                    // 1. Construct command
                    byte[] tag = System.Text.Encoding.UTF8.GetBytes("002");
                    // The caller's PID XML is the payload under tag "002". A null body makes
                    // GetBytes throw and returns an empty string.
                    byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(pidxml);
                    int lengthValue = valueBytes.Length;

                    // Convert length to a fixed-size 5-byte ASCII string
                    byte[] frame = new byte[8 + lengthValue];
                    string lengthString = lengthValue.ToString("D5"); // "D5" = ensures 5 digits, zero-padded
                    byte[] asciiLength = System.Text.Encoding.ASCII.GetBytes(lengthString);

                    // Copy the 3-byte tag into the first 3 bytes
                    Array.Copy(tag, 0, frame, 0, 3);

                    // Copy the 5-byte ASCII length into the next 5 bytes
                    Array.Copy(asciiLength, 0, frame, 3, 5);

                    Array.Copy(valueBytes, 0, frame, 8, lengthValue);

                    // 2. Write command to pipe
                    pipeClient.Write(frame, 0, frame.Length);
                    pipeClient.Flush();

                    System.Console.WriteLine("Sent command:" + pidxml);


                    // 3.1 Read response
                    byte[] header = new byte[8];
                    int offset = 0;
                    while (offset < 8)
                    {
                        int read = pipeClient.Read(header, offset, 8 - offset);
                        if (read == 0)
                            throw new System.IO.IOException("Pipe closed by server.");
                        offset += read;
                    }

                    // Extract the first 3 bytes (tag)
                    byte[] retTag = new byte[3];
                    Array.Copy(header, 0, retTag, 0, 3);

                    // Extract the next 5 bytes (length) as ASCII
                    byte[] lenBytes = new byte[5];
                    Array.Copy(header, 3, lenBytes, 0, 5);

                    // Convert ASCII bytes to a string and then to an integer
                    int length = int.Parse(System.Text.Encoding.ASCII.GetString(lenBytes));


                    // 3.2 If there's a value part, read it
                    if (length > 0)
                    {
                        byte[] valueBuf = new byte[length];
                        int valOffset = 0;
                        while (valOffset < length)
                        {
                            int read = pipeClient.Read(valueBuf, valOffset, length - valOffset);
                            if (read == 0)
                                throw new System.IO.IOException("Pipe closed by server.");
                            valOffset += read;
                        }
                        string retTagString = System.Text.Encoding.UTF8.GetString(retTag);

                        response = System.Text.Encoding.UTF8.GetString(valueBuf);
                    }


                    // Disconnect
                    System.Console.WriteLine(string.Format(
                        "Received response: Tag=0x{0}, Length={1}, Value={2}",
                        retTag, length, response
                        ));

                    // The reply must be Base64 produced under passPhrase with Encrypt1's scheme.
                    // Otherwise Decrypt1 returns null, and that null becomes the body.
                    responseDecrypt = Decrypt1(response, passPhrase);

                    System.Console.WriteLine("CLIENT : Data received from pipe, length: " + (responseDecrypt == null ? 0 : responseDecrypt.Length));

                    System.Console.WriteLine("Disconnected from pipe.\n");
                }
            }
            catch (OperationCanceledException)
            {
                System.Console.WriteLine("Operation canceled.");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }

            return Content(System.Net.HttpStatusCode.OK, responseDecrypt);
        }

        /// <summary>
        /// Makes up to five blocking Connect attempts, sleeping one second after each IOException,
        /// including the last, so total failure costs at least five seconds of sleep. Other
        /// exception types propagate immediately.
        /// </summary>
        private bool TryConnectPipe(NamedPipeClientStream pipeClient)
        {
            const int maxRetries = 5;

            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    pipeClient.Connect();
                    return true; // Connection successful
                }
                catch (IOException ex)
                {
                    Console.WriteLine($"Failed to connect to pipe. Attempt {attempt + 1} of {maxRetries}. Error: {ex.Message}");
                    Thread.Sleep(1000); // Wait before retrying
                }
            }

            return false; // All retries failed
        }

        /// <summary>
        /// Unlike TryConnectPipe, this retries on any exception and logs success. It defaults to
        /// three attempts with a one-second pause after each failure.
        /// </summary>
        private bool TryReconnectPipe(NamedPipeClientStream pipeClient, int maxRetries = 3)
        {
            int retries = 0;
            bool connected = false;

            while (retries < maxRetries && !connected)
            {
                try
                {                    
                    pipeClient.Connect();
                    connected = true;
                    Console.WriteLine("Pipe Reconnected successfully.");
                }
                catch (Exception ex)
                {
                    retries++;
                    Console.WriteLine($"Error reconnecting to pipe: {ex.Message}. Attempt {retries}/{maxRetries}.");
                    Thread.Sleep(1000); // Delay before retrying
                }
            }

            return connected;
        }

        [HttpGet]
        public IHttpActionResult GetMACAddress()
        {
            string macId = null;
            try
            {
                // Reads MachineGuid through the 64-bit registry view even in a 32-bit process. The
                // body is that GUID, not an adapter address, and it is null when the key or value
                // is absent.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
                {
                    macId = key?.GetValue("MachineGuid")?.ToString();
                }
            }
            catch (Exception ex)
            {

            }

            return Content(System.Net.HttpStatusCode.OK, macId);
        }


        /// <summary>
        /// Inside this controller, this nested type takes precedence over
        /// System.Drawing.Imaging.BitmapData, which the using directives also bring in;
        /// GetBitmapData and GetLogo both refer to this one.
        /// </summary>
        public class BitmapData
        {
            /// <summary>
            /// Row-major, with Width dots per row; true means a dark dot to print.
            /// </summary>
            public BitArray Dots { get; set; }
            public int Height { get; set; }
            public int Width { get; set; }
        }
    }
}
