/*
 * Exposes WCF REST operations that drive one serial PIN pad through the static PINPad in COMPort
 * and return JSONMessage, GetVersionInfo or CardInfo results. Connect opens a numbered port and
 * records it in PINPad.ComPortNumber. Each later device operation checks that value: when it is
 * empty a new PINPad is built on COM9, and otherwise the existing one is reopened if it is
 * offline. Card reads parse the reader's reply by separators and fixed offsets, and keep the card
 * number in a static field so that AcceptEncryptPin can later request a PIN for the same card.
 * Status "1" means success; "0" or a library code string means failure.
 */
using System;

using System.Diagnostics;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using Ixdara;
namespace VFWCFService
{
    public class VFService : IVFService
    {
        /// <summary>
        /// Static, so every service instance shares one pad; Connect replaces it, Disconnect sets
        /// it to null, and the other operations create it on COM9 only when no port number is
        /// recorded.
        /// </summary>
        public static PINPad COMPort;
        /// <summary>
        /// Number parsed from the Connect route; 0 means no port is opened.
        /// </summary>
        private int comPort;

        /// <summary>
        /// Holds the first command each card read sends before it waits for a card.
        /// </summary>
        private string vpmedia = "";
        /// <summary>
        /// Filled by GetVersion from two device replies and copied into GetVersionInfo.
        /// </summary>
        public string APPVERSION = "";
        public string DEVICEVERSION = "";
        public string OSVERSION = "";
        public string DLLVERSION = "";
        public string MODEL = "";

        /// <summary>
        /// Filled by the card-read parsers and copied into CardInfo; a field a read does not assign
        /// keeps its value from an earlier call on this instance.
        /// </summary>
        public String CardHolderName;
        public string ExpiryDate;
        public string TrackData;
        public string Track1Data;
        public string Track2Data;
        /// <summary>
        /// Static, so a read in any instance lets AcceptEncryptPin proceed; in mode 1 it holds a
        /// 32-character slice of the reply rather than the number sent in the PIN request.
        /// </summary>
        public static string CardNumber = "";
        public static string TPK = "";

        /// <summary>
        /// Sixteen characters taken from offset 8 of the PIN reply; Encryption is set to "0" or "1"
        /// to match the read mode.
        /// </summary>
        public String PINBLOCK = "";
        public String Encryption = "";
        private System.Text.StringBuilder logtext = new System.Text.StringBuilder();
        /// <summary>
        /// One message object is reused by every JSONMessage operation, so a field a call does not
        /// set keeps the value from the previous call.
        /// </summary>
        private JSONMessage jsonMsg = new JSONMessage();

        /// <summary>
        /// Sent as a raw command after the card and PIN exchanges, including in their finally
        /// blocks.
        /// </summary>
        private const string PPAD_SET_IDLE_PROMPT = "Z8 Ixdara India ";


        /// <summary>
        /// Method "*" accepts any HTTP verb; the route segment is the COM port number.
        /// </summary>
        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "Connect/{comPortGlobal}")]
        public JSONMessage Connect(string comPortGlobal)
        {
            try
            {
                EventLog evtLog = new EventLog();
                evtLog.Source = "Ixdara Pinpad";
                evtLog.WriteEntry("VF Connect.");
                // int.Parse throws FormatException on non-numeric input, and the catch below
                // handles only the library exception type, so that case reaches WCF.
                comPort = int.Parse(comPortGlobal);
                
                // Port 0 opens nothing and returns jsonMsg as it already stands.
                if (comPort == 0) { }
                else
                {
                   
                    // For example, "5" opens "COM5"; timeouts, ack handling and buffer size are
                    // set before opening.
                    COMPort = new PINPad("COM" + comPort.ToString());
                    evtLog.WriteEntry("Test ComPort - " + comPort.ToString());
                    COMPort.TimeoutPeriod = 10000;
                    COMPort.UseAckNack = true;
                    COMPort.AckTimeoutPeriod = 2500;
                    COMPort.BufferLength = 1024;
                    
                    // On a failed open, COMPort stays assigned but ComPortNumber is not recorded,
                    // so later calls still build their own pad on COM9.
                    if (COMPort.OpenConnect() != true)
                    {
                        jsonMsg.message = IxdaraException.ERROR_IN_CONNECTION;
                        jsonMsg.Status = "0";
                        return jsonMsg;
                    }
                    evtLog.WriteEntry("Connect Comport Status :" + COMPort.Online.ToString());
                    // Recording the number is what makes later operations reuse this COMPort
                    // instead of creating one on COM9.
                    PINPad.ComPortNumber = comPort.ToString();
                    evtLog.WriteEntry("Line:85-Temporary Comport  - " + PINPad.ComPortNumber);
                    if (COMPort.Online == true)
                    {
                        // Only when the pad reports online is "11" sent and the timeout lowered to
                        // 5000 for later commands.
                        COMPort.Command("11");
                        evtLog.WriteEntry("Line - 80 :Connect Online");
                        COMPort.TimeoutPeriod = 5000;
                    }

                    // Success is reported once OpenConnect returned true, even if Online was
                    // false.
                    jsonMsg.message = "Connection Successful";
                    jsonMsg.Status = "1";
                }

                return jsonMsg;
            }
            catch (IxdaraException)
            {
                // Closes only a pad that is online before reporting the connection error.
                if (COMPort != null && COMPort.Online)
                {
                    COMPort.Close();
                }

                jsonMsg.message = IxdaraException.ERROR_IN_CONNECTION;
                jsonMsg.Status = "0";
                return jsonMsg;
            }
        }

        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "Disconnect")]
        public JSONMessage Disconnect()
        {
            // A recorded port is closed if online, and both the pad and the number are cleared, so
            // later calls fall back to COM9; with no recorded port only a garbage collection runs.
            // Success is reported either way.
            if (PINPad.ComPortNumber != "")
            {
                if (COMPort != null && COMPort.Online)
                {
                    COMPort.Close();
                }
                COMPort = null;
                PINPad.ComPortNumber = "";
            }
            else
            {
                GC.Collect();
            }
            jsonMsg.message = "Disconnection Successful";
            jsonMsg.Status = "1";
            return jsonMsg;
        }

        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "DisplayText/{messageToDisplay}")]
        public JSONMessage DisplayText(string messageToDisplay)
        {
            try
            {
                EventLog evtLog = new EventLog();
                evtLog.Source = "Ixdara Pinpad";
                evtLog.WriteEntry("VF DisplayText.");
                // Port selection used by every device operation: with no recorded number a new pad
                // is built on COM9 without calling Open; otherwise the existing pad is reopened if
                // offline, which relies on Disconnect clearing the pad and the number together.
                if (PINPad.ComPortNumber == "")
                {
                    COMPort = new PINPad("COM9");
                }
                else
                {
                    if (COMPort.Online != true)
                    {
                        COMPort.Open();
                    }
                }
                evtLog.WriteEntry("Calling Display Cammand");
                // At most 16 characters; a 17-character text returns the length error with its
                // code as Status, and the port is not closed on that path.
                if (messageToDisplay.Length > 16)
                {
                    jsonMsg.message = IxdaraException.EXCEED_CHARACTER_LENGTH;
                    jsonMsg.Status = IxdaraException.EXCEED_CHARACTER_LENGTH_CODE.ToString();
                    return jsonMsg;
                }
                // The text follows the command prefix and a NUL character; the port is closed
                // right after.
                COMPort.Command("Z2\0" + messageToDisplay);
                COMPort.Close();
                jsonMsg.message = "Message displayed successfully.";
                jsonMsg.Status = "1";
                return jsonMsg;
            }
            catch (Exception ex)
            {
                // Any exception, including a null message, yields its message with Status "0".
                jsonMsg.message = ex.Message;
                jsonMsg.Status = "0";
                return jsonMsg;
            }
        }

        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "GetVersion")]
        public GetVersionInfo GetVersion()
        {
            string resp = null;
            try
            {
                EventLog evtLog = new EventLog();
                evtLog.Source = "Ixdara Pinpad";
                evtLog.WriteEntry("START GetVersion");

                if (PINPad.ComPortNumber == "")
                {
                    COMPort = new PINPad("COM9");
                }
                else
                {
                    if (COMPort.Online != true)
                    {
                        COMPort.Open();
                    }
                }

                // The reply minus its first four characters is the application version; for
                // example a ten-character reply gives its last six.
                COMPort.Command("14", ref resp);
                evtLog.WriteEntry(resp);

                APPVERSION = resp.Substring(4, resp.Length - 4);
                resp = "";
                // The second reply is read at fixed offsets: model from 5 to 13, serial from 29 to
                // 39 and OS from 41 to 53, so it must be at least 54 characters or Substring
                // throws.
                COMPort.Command("M11", ref resp);
                DEVICEVERSION = resp.Substring(29, 11);

                MODEL = resp.Substring(5, 9).Trim();
                OSVERSION = resp.Substring(41, 13);
                // Taken from the static PINPad.version, not from the device.
                DLLVERSION = PINPad.version;
                COMPort.Close();
            }
            catch (IxdaraException)
            {
                // Only the library exception is translated here, into the device-number error;
                // other exceptions propagate unchanged.
                throw new IxdaraException(IxdaraException.ERROR_IN_GETTING_DEVICE_NUMBER_CODE, IxdaraException.ERROR_IN_GETTING_DEVICE_NUMBER);
            }
            return new GetVersionInfo()
            {
                Status = "1",
                Application_Version = APPVERSION,
                Device_SerialNumber = DEVICEVERSION,
                Model = MODEL,
                OS_Version = OSVERSION,
                DLL_Version = DLLVERSION
            };
        }

        /// <summary>
        /// Reads a card and then asks the pad for a PIN in the same call; the route is DoTran.
        /// </summary>
        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "DoTran/{mode}")]
        public CardInfo CardDetails(string mode)
        {
            string resp = null;
            int isCardSwiped = 0;
            try
            {
                EventLog evtLog = new EventLog();
                evtLog.Source = "Ixdara Pinpad";
                evtLog.WriteEntry("VF DoTran.");

                if (PINPad.ComPortNumber == "")
                {
                    COMPort = new PINPad("COM9");
                }
                else
                {
                    if (COMPort.Online != true)
                    {
                        COMPort.Open();
                    }
                }

                // The first command is sent with a 10000 timeout and its reply discarded; the
                // timeout is then raised to 30000 for the card read.
                vpmedia = "SWIPE_ANIM";
                COMPort.TimeoutPeriod = 10000;
                COMPort.Command(vpmedia, ref resp);
                resp = null;
                COMPort.TimeoutPeriod = 30000;

                // Mode "0" sends Q4000 and mode "1" sends Q4002; any other mode throws while resp
                // is still null and isCardSwiped is 0, so the catch reports the card as not
                // swiped.
                if (mode == "0")
                {
                    evtLog.WriteEntry("Before Q4000.");
                    COMPort.Command("Q4000", ref resp);
                    evtLog.WriteEntry("After Q4000.");
                }
                else if (mode == "1")
                {
                    evtLog.WriteEntry("Before Q4002.");
                    COMPort.Command("Q4002", ref resp);
                    evtLog.WriteEntry("After Q4002.");
                }

                else
                {
                        throw new IxdaraException(IxdaraException.INVALID_KEY_TYPE_CODE, IxdaraException.INVALID_KEY_TYPE);
                }
                COMPort.Command(PPAD_SET_IDLE_PROMPT);
                COMPort.Close();

                // Example: for "X.1111=2203abc\x1Cname^AB^rest" the number is "1111" (between the
                // first '.' and '='), the name is "AB" (after the first '^'), the expiry is the
                // four characters after '=', "2203", and the text after '.' splits at the FS
                // character into Track2 "1111=2203abc" and Track1 "name^AB^rest". The repeated '^'
                // in the separator array acts as a single separator.
                if (resp.Length > 4 && mode == "0")
                {
                    evtLog.WriteEntry("Enters Mode - 0");
                    CardNumber = resp.Split(new String[] { "." }, StringSplitOptions.None)[1].Split(new Char[] { '=' })[0].Trim();
                    CardHolderName = resp.Split(new Char[] { '^', '^' })[1].Trim();
                    ExpiryDate = resp.Substring(resp.IndexOf('=') + 1, 4);
                    TrackData = resp.Substring(resp.IndexOf('.') + 1);
                    String[] TotalTrackData = Regex.Split(TrackData, "\x1C");
                    Track2Data = TotalTrackData[0];
                    Track1Data = TotalTrackData[1];

                    // Clearing resp and setting isCardSwiped before the PIN command lets the catch
                    // report a PIN-request error, rather than a missing card, if no reply comes
                    // back.
                    resp = null;
                    isCardSwiped = 1;
                    COMPort.TimeoutPeriod = 120000;

                    // The plain card number is embedded in the PIN request, and the timeout is
                    // raised to 120000 to allow time for entry; the reply must be at least 24
                    // characters for the PIN block slice.
                    COMPort.Command("Z62." + CardNumber + "\u001C00000000000000000412" +
                                             "Y Enter PIN" +
                                            "\x1C\x1CPlease Wait...", ref resp);
                    PINBLOCK = resp.Substring(8, 16);
                    Encryption = "0";
                    COMPort.Command(PPAD_SET_IDLE_PROMPT);
                    COMPort.Close();
                }
                else if (mode == "1")
                {
                    evtLog.WriteEntry("Enters mode 1");
                    String CardNumber1 = resp.Split(new String[] { "." }, StringSplitOptions.None)[1].Split(new Char[] { '=' })[0].Trim();
                    ExpiryDate = resp.Substring(resp.IndexOf('=') + 1, 4);
                    String[] DataSplit = Regex.Split(resp.Substring(resp.IndexOf('.') + 1), "\x1C");
                    Track2Data = DataSplit[1].Substring(20, 48);
                    CardNumber = DataSplit[1].Substring(68, 32);
                    CardHolderName = DataSplit[1].Substring(101);
                    isCardSwiped = 1;
                    resp = null;
                    COMPort.TimeoutPeriod = 120000;
                    COMPort.Command("Z62." + CardNumber1 + "\u001C00000000000000000412" +
                                             "Y Enter PIN" +
                                            "\x1C\x1CPlease Wait...", ref resp);
                    PINBLOCK = resp.Substring(8, 16);
                    Encryption = "1";
                    COMPort.Close();
                }
                else
                {
                    // Reached only in mode 0 when the reply is four characters or fewer; this
                    // returns status "0" with the fields as they stand.
                    return new CardInfo()
                    {
                        status = "0",
                        cardNumber = CardNumber,
                        cardExpiry = ExpiryDate,
                        cardHolderName = CardHolderName,
                        track2Data = Track2Data,
                        track1Data = Track1Data,
                        PinBlock = PINBLOCK,
                        Encryption = Encryption
                    };
                }
            }
            catch (Exception ex)
            {
                // A null resp means the failure came before any reply was kept. A non-null resp is
                // usually a short PIN reply: for example a five-character "Z6208" makes
                // Substring(8, 16) throw, and that reply is matched to a specific code here.
                if (resp == null)
                {
                    if (isCardSwiped == 0)
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.ERROR_GET_NOT_SWIPED_CODE.ToString(),
                            message = IxdaraException.ERROR_GET_NOT_SWIPED_REQUEST
                        };
                    }
                    else
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.ERROR_GET_PIN_REQUEST_CODE.ToString(),
                            message = IxdaraException.ERROR_GET_PIN_REQUEST
                        };
                    }
                }
                else
                {
                    if (resp.Equals("Z6202"))
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.INVALID_FORMAT_CODE.ToString(),
                            message = IxdaraException.INVALID_FORMAT
                        };
                    }
                    else if (resp.Equals("Z6299"))
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.PIN_BLOCK_GENERATION_FAILED_CODE.ToString(),
                            message = IxdaraException.PIN_BLOCK_GENERATION_FAILED
                        };
                    }
                    else if (resp.Equals("Z6208"))
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.PIN_CANCELLED_CODE.ToString(),
                            message = IxdaraException.PIN_CANCELLED
                        };
                    }
                    else if (resp.Equals("Z6206"))
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.ERROR_ENTERING_PIN_CODE.ToString(),
                            message = IxdaraException.ERROR_ENTERING_PIN
                        };
                    }
                    // Any other reply, such as a read reply that failed to parse, returns the
                    // exception message.
                    return new CardInfo()
                    {
                        status = "0",
                        message = ex.Message
                    };
                }
            }
            finally
            {
                // Runs after every return in the try and catch, so the final command and Close
                // happen after the result has already been built.
                COMPort.Command(PPAD_SET_IDLE_PROMPT);
                COMPort.Close();
            }
            // Reached only after a full mode 0 or mode 1 read followed by a PIN block.
            return new CardInfo()
            {
                status = "1",
                cardNumber = CardNumber,
                cardExpiry = ExpiryDate,
                cardHolderName = CardHolderName,
                track2Data = Track2Data,
                track1Data = Track1Data,
                PinBlock = PINBLOCK,
                Encryption = Encryption
            };
        }

        /// <summary>
        /// Both route segments carry the key type and the key text.
        /// </summary>
        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "InjectKey/{KeyType}/{inputKey}")]
        public JSONMessage InjectKey(String KeyType, string inputKey)
        {
            
            try
            {
                String know_keytype="";
                string resp=null;
                string sendbytes ="";

                if (PINPad.ComPortNumber == "")
                {
                    COMPort = new PINPad("COM9");
                }
                else
                {
                    if (COMPort.Online != true)
                    {
                        COMPort.Open();
                    }
                }
                COMPort.TimeoutPeriod = 5000;
                // The status query's reply is discarded, because resp is reset before the load
                // command is sent.
                COMPort.Command("04"+KeyType,ref resp);
                // The key must be exactly 32 characters; 31 or 33 throws, and the catch returns
                // that message.
                if (inputKey.Length < 32 || inputKey.Length > 32)
                {
                    throw new Exception("Key Length is not valid ");
                }
                // Type "0" sends "020"+key as TMK1 and "1" sends "021"+key as TMK2; "2" sends
                // "150"+key as TPK and "3" sends "161"+key as TDK. Any other type leaves sendbytes
                // empty.
                if (KeyType == "0" || KeyType == "1")
                {
                    if (KeyType == "0")
                    {
                        know_keytype = "TMK1";                        
                    }
                    if (KeyType == "1")
                    {
                        know_keytype = "TMK2";                        
                    }
                    sendbytes = "02"+KeyType+inputKey  ;
                }
                else if (KeyType == "2")
                {
                    know_keytype = "TPK";                    
                    // Rewriting KeyType also changes the follow-up query to "040" or "041".
                    KeyType = "0";
                    
                    sendbytes = "15" + KeyType + inputKey;
                }
                    
                else if (KeyType == "3")
                {
                    know_keytype = "TDK";                    
                    KeyType = "1";
                    sendbytes = "16" + KeyType + inputKey;
                }

                resp = null;               
                COMPort.Command(sendbytes, ref resp);

                if (resp == null || resp.Length == 0)
                {
                    throw new Exception("Invalid response from PINPad");
                }
                // The pad must echo the exact command back; any other reply is treated as failure.
                if (resp != sendbytes)
                {
                    throw new Exception("Invalid response from PINPad");
                }
                resp = null;
                COMPort.Command("04"+KeyType, ref resp);
                COMPort.Close();
               
                if (resp == null || resp.Length == 0)
                {
                    throw new Exception("Invalid response from PINPad");
                }
             
                else if (resp[2] == 'F')
                {
                    jsonMsg.message = know_keytype + "-Key Loaded Successfully";
                    jsonMsg.Status = "1";
                }
                else
                {
                    jsonMsg.message = "Key Load Failed";
                    jsonMsg.Status = "0";                    
                }
            }
            catch (Exception ex)
            {
                // Any failure closes an online pad and returns the exception message with Status
                // "0".
                if (COMPort != null && COMPort.Online)
                {
                    COMPort.Close();
                }
                jsonMsg.message = ex.Message;
                jsonMsg.Status = "0";
            }
            return jsonMsg;
        }

        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "AcceptEncryptPin")]
        public JSONMessage AcceptEncryptPin()
        {
            try
            {
                // Asks for a PIN for the card kept in the static CardNumber from an earlier read,
                // without reading a card itself.
                EventLog evtLog = new EventLog();
                evtLog.Source = "Ixdara Pinpad";
                evtLog.WriteEntry("VF AcceptEncryptPin.");

                if (PINPad.ComPortNumber == "")
                {
                    COMPort = new PINPad("COM9");
                }
                else
                {
                    if (COMPort.Online != true)
                    {
                        COMPort.Open();
                    }
                }

                int key = 0;
                String resp = null;

                if (key < 0 || key > 9)
                {
                    jsonMsg.message = "Invalid Key Slot - 0 to 9 are valid slots";
                }
                // An empty CardNumber returns before any device command, but the finally below
                // still sends the final command and closes.
                if (CardNumber == "")
                {
                    jsonMsg.message = "Please swipe the card first";
                    jsonMsg.Status = "0";
                    return jsonMsg;
                }
                COMPort.TimeoutPeriod = 120000;
                evtLog.WriteEntry("Before Z2");

                COMPort.Command("Z62." + CardNumber + "\u001C00000000000000000412" +
                                         "Y Enter PIN" +
                                         "\x1C\x1CPlease Wait...", ref resp);

                // Known error replies return before the explicit Close; the finally handles the
                // close.
                if (resp.Equals("Z6202"))
                {
                    jsonMsg.message = IxdaraException.INVALID_FORMAT;
                    jsonMsg.Status = IxdaraException.INVALID_FORMAT_CODE.ToString();
                    return jsonMsg;
                }
                else if (resp.Equals("Z6299"))
                {
                    jsonMsg.message = IxdaraException.PIN_BLOCK_GENERATION_FAILED;
                    jsonMsg.Status = IxdaraException.PIN_BLOCK_GENERATION_FAILED_CODE.ToString();
                    return jsonMsg;
                }
                else if (resp.Equals("Z6208"))
                {
                    jsonMsg.message = IxdaraException.PIN_CANCELLED;
                    jsonMsg.Status = IxdaraException.PIN_CANCELLED_CODE.ToString();
                    return jsonMsg;
                }
                else if (resp.Equals("Z6206"))
                {
                    jsonMsg.message = IxdaraException.ERROR_ENTERING_PIN;
                    jsonMsg.Status = IxdaraException.ERROR_ENTERING_PIN_CODE.ToString();
                    return jsonMsg;
                }

                COMPort.Close();
                if (resp == null || resp.Length == 0)
                {
                    jsonMsg.message = "Invalid response from PINPad";
                }
                else if (resp.Length == 4)
                {
                    jsonMsg.message = "Invalid Key entered";
                    jsonMsg.Status = "0";
                    return jsonMsg;
                }

                // Uses the same slice as PINBLOCK; a reply shorter than 24 characters throws, and
                // the catch returns the exception message.
                jsonMsg.message = "PIN has been entered.....! PPAD RESP:" + resp.Substring(8, 16);
                jsonMsg.Status = "1";
                return jsonMsg;
            }
            catch (Exception ex)
            {
                jsonMsg.message = ex.Message;
                jsonMsg.Status = "0";
                return jsonMsg;
            }
            finally
            {
                // Runs on every exit, including the early returns above.
                COMPort.Command(PPAD_SET_IDLE_PROMPT);
                COMPort.Close();
            }
        }

        /// <summary>
        /// Reads a card without a PIN request, so the result has no PinBlock.
        /// </summary>
        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "GetCardDetails/{mode}")]
        public CardInfo GetCardDetails( string mode)
        {
            String resp = null;
            try
            {
                EventLog evtLog = new EventLog();
                evtLog.Source = "Ixdara Pinpad";
                evtLog.WriteEntry("VF carddetails.");
                vpmedia = "SWIPE_ANIM";
                if (PINPad.ComPortNumber == "")
                {
                    COMPort = new PINPad("COM9");
                }
                else
                {
                    if (COMPort.Online != true)
                    {
                        COMPort.Open();
                    }
                }
                COMPort.TimeoutPeriod = 10000;
                COMPort.Command(vpmedia, ref resp);
                resp = null;
                COMPort.TimeoutPeriod = 30000;

                if (mode == "0")
                {
                    evtLog.WriteEntry("Before Q4000");
                    COMPort.Command("Q4000", ref resp);
                    evtLog.WriteEntry("After Q4000.");
                }
                else if (mode == "1")
                {
                    evtLog.WriteEntry("Before Q4002");
                    COMPort.Command("Q4002", ref resp);
                    // In mode 1, two short replies map to encryption error codes before any
                    // parsing is tried.
                    if (resp.Equals("Q403"))
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.ENCRYPTION_NOT_ENABLED_CODE.ToString(),
                            message = IxdaraException.ENCRYPTION_NOT_ENABLED
                        };
                    }
                    else if (resp.Equals("Q499"))
                    {
                        return new CardInfo()
                        {
                            status = IxdaraException.ENCRYPTION_FAILED_CODE.ToString(),
                            message = IxdaraException.ENCRYPTION_FAILED
                        };
                    }
                    evtLog.WriteEntry("After Q4002");
                }

                else
                {
                    // An invalid mode throws while resp is null, which the catch reports as not
                    // swiped.
                    throw new IxdaraException(IxdaraException.INVALID_KEY_TYPE_CODE, IxdaraException.INVALID_KEY_TYPE);
                }

                // Same parsing as the read in CardDetails, but the result is returned right away
                // with status "1".
                if (resp.Length > 4 && mode == "0")
                {
                    evtLog.WriteEntry("Enters mode-0");

                    CardNumber = resp.Split(new String[] { "." }, StringSplitOptions.None)[1].Split(new Char[] { '=' })[0].Trim();
                    CardHolderName = resp.Split(new Char[] { '^', '^' })[1].Trim();

                    ExpiryDate = resp.Substring(resp.IndexOf('=') + 1, 4);
                    TrackData = resp.Substring(resp.IndexOf('.') + 1);
                    String[] TotalTrackData = Regex.Split(TrackData, "\x1C");
                    Track2Data = TotalTrackData[0];
                    Track1Data = TotalTrackData[1];
                    Encryption = "0";
                    return new CardInfo()
                   {
                       status = "1",
                       cardNumber = CardNumber,
                       cardExpiry = ExpiryDate,
                       cardHolderName = CardHolderName,
                       track2Data = Track2Data,
                       track1Data = Track1Data,
                     
                       Encryption = Encryption
                   };
                }
                else if (mode == "1")
                {
                    evtLog.WriteEntry("Enters mode 1");
                    String CardNumber1 = resp.Split(new String[] { "." }, StringSplitOptions.None)[1].Split(new Char[] { '=' })[0].Trim();
                    ExpiryDate = resp.Substring(resp.IndexOf('=') + 1, 4);
                    String[] DataSplit = Regex.Split(resp.Substring(resp.IndexOf('.') + 1), "\x1C");
                    Track2Data = DataSplit[1].Substring(20, 48);
                    CardNumber = DataSplit[1].Substring(68, 32);
                    CardHolderName = DataSplit[1].Substring(101);
                    Encryption = "1";
                    return new CardInfo()
                    {
                        status = "1",
                        cardNumber = CardNumber,
                        cardExpiry = ExpiryDate,
                        cardHolderName = CardHolderName,
                        track2Data = Track2Data,
                        track1Data = Track1Data,

                        Encryption = Encryption
                    };

                }
            
            }
            catch (Exception ex)
            {
                // Without PIN replies to match, any exception after a reply was received returns
                // its message with status "0".
                if (resp == null)
                {
                    return new CardInfo()
                    {
                        status = IxdaraException.ERROR_GET_NOT_SWIPED_CODE.ToString(),
                        message = IxdaraException.ERROR_GET_NOT_SWIPED_REQUEST
                    };
                }
                return new CardInfo()
                {
                    status = "0",
                    message = ex.Message
                };
            }
            finally
            {
                // Runs after every return, so the final command and Close come after each read.
                COMPort.Command(PPAD_SET_IDLE_PROMPT);
                COMPort.Close();
            }
            // Reached only in mode 0 with a reply of four characters or fewer; returns status "0"
            // with the fields as they stand.
            return new CardInfo()
            {
                status = "0",
                cardNumber = CardNumber,
                cardExpiry = ExpiryDate,
                cardHolderName = CardHolderName,
                track2Data = Track2Data,
                track1Data = Track1Data,

                Encryption = Encryption
            };
        }


        /// <summary>
        /// Echoes the route segment without touching the device; Status keeps the value the shared
        /// message already held.
        /// </summary>
        [System.ServiceModel.Web.WebInvoke(Method = "*", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json, UriTemplate = "Data/{messageToDisplay}")]
        public JSONMessage DisplaySampleText(string messageToDisplay)
        {
            jsonMsg.message = "You entered: " + messageToDisplay;
            return jsonMsg;
        }
    }

    /// <summary>
    /// Filled by GetVersion; Device_SerialNumber receives the fixed-offset slice held in
    /// DEVICEVERSION.
    /// </summary>
    public class GetVersionInfo
    {
        public string Application_Version { get; set; }
        public string Device_SerialNumber { get; set; }
        public string Model { get; set; }
        public string OS_Version { get; set; }
        public string DLL_Version { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Status is "1" on success, "0" on failure, or a library error code as text.
    /// </summary>
    public class JSONMessage
    {
        public string message { get; set; }
        public string Status { get; set; }
    }
    public class InjectKey
    {
        public string inputKey { get; set; }
    }

    /// <summary>
    /// Serialized as the JSON reply of both card reads; status and message are typed object but
    /// receive only strings in this code.
    /// </summary>
    public class CardInfo
    {
        public string cardNumber { get; set; }
        public string cardHolderName { get; set; }
        public string cardExpiry { get; set; }
        public string track1Data { get; set; }
        public string track2Data { get; set; }
        public string PinBlock { get; set; }
        public string Encryption { get; set; }
        public object status { get; set; }
        public object message { get; set; }

    }
}
