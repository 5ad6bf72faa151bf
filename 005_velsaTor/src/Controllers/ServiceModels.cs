/*
 * Declares plain data classes, each made only of public get/set auto-properties with no
 * constructors, validation or methods. Every instance therefore starts with null strings and zero
 * integers until a caller assigns them.
 */
namespace velsaTor.Controllers
{
    /// <summary>
    /// Holds one string key paired with one string value. Neither is checked, so null, empty or
    /// repeated keys are all allowed.
    /// </summary>
    public class RequestData
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }


    public class InputData
    {
        public string Dir { get; set; }
        public string FileName { get; set; }
        public string FileData { get; set; }
    }

    public class RuPayPinBlockInputData
    {
        public string swipeDeviceType { get; set; }
        public string track2Data { get; set; }
    }


    public class RuPayOtpBlockInputData
    {
        public string swipeDeviceType { get; set; }
        public string track2Data { get; set; }
        public string otpLength { get; set; }
    }

    public class RuPayInjectTpkTdkInput
    {
        public string swipeDeviceType { get; set; }
        public string tpk { get; set; }
        public string tdk { get; set; }
    }

    public class RuPayInjectTmkInput
    {
        public string swipeDeviceType { get; set; }
        public string tmk { get; set; }
    }

    public class POSDeviceProps
    {
        public string textToPrint { get; set; }
        public string comPort { get; set; }
        public string printerDeviceType { get; set; }
    }


    /// <summary>
    /// The numeric print settings are ints and fall back to 0 when not assigned.
    /// </summary>
    public class PassBookPrintInput
    {
        public string printData { get; set; }
        public int font { get; set; }
        public int cpi { get; set; }
        public int lpi { get; set; }
        public int linesPrinted { get; set; }
        /// <summary>
        /// This and isPageBreakAtThirty look like yes/no flags but are strings, not bool, so the
        /// type enforces no format for them.
        /// </summary>
        public string secondPageheaderSpaceReqd { get; set; }
        public string isPageBreakAtThirty { get; set; }
        public int maxLinesPassbookCanPrint { get; set; }
        public int firstPageVerticalStartIndex { get; set; }
        public string bank { get; set; }
    }

    public class EmvInput
    {
        public string swipeDeviceType { get; set; }
        public string otherParams { get; set; }
    }

    public class PostDataResponse
    {
        public string fName { get; set; }
        public string fContent { get; set; }
    }

    /// <summary>
    /// Every field is a string, and nothing here encodes, decodes or checks their contents.
    /// </summary>
    public class OtpDataResponse
    {
        public string encryptedData { get; set; }
        public string encryptedsessionKey { get; set; }
        public string encryptedPid { get; set; }
        public string encryptedPidBlock { get; set; }
        public string ci { get; set; }
    }

    /// <summary>
    /// Volume and rate are ints that default to 0. SpeakReqInputs instead carries a language string
    /// and has neither setting.
    /// </summary>
    public class SpeakReqInput
    {
        public string textToSpeak { get; set; }
        public int volume { get; set; }
        public int rate { get; set; }
    }

    public class SpeakReqInputs
    {
        public string textToSpeak { get; set; }
        public string lang { get; set; }
    }

}
