/*
 * Defines an exception that carries a numeric status and a text message, together with a table of
 * status codes and matching texts for PIN entry, card swipe, key loading, device and connection
 * failures. Callers take a code and text pair from the static fields and pass both to the
 * constructor. The Message property then returns the stored text instead of the base Exception
 * message.
 */
using System;

namespace Ixdara
{
    public class IxdaraException : Exception
    {
        /// <summary>
        /// Each status is a pair of an int code field and a string text field. These are static
        /// fields rather than constants, so their values are read at run time.
        /// </summary>
        public static int Success = 101;
        public static string SUCCESS = "SUCCESS";

        public static int RECIEVE_DATA_ERROR_CODE = 102;
        public static string RECIEVE_DATA_ERROR = "Unable to Recieve Data";

        public static int SEND_DATA_ERROR_CODE = 103;
        public static string SEND_DATA_ERROR = "Unable to Send Data";

        public static int PARAMETER_ERROR_CODE = 104;
        public static string PARAMETER_ERROR = "Parameter Error";

        public static int PIN_KEY_NOT_LOADED_CODE = 105;
        public static string PIN_KEY_NOT_LOADED = "Unable to load PinKey";

        public static int TRACK_KEY_NOT_LOADED_CODE = 106;
        public static string TRACK_KEY_NOT_LOADED = "Unable to load TrackKey";

        public static int USER_CANCEL_INPUT_PIN_CODE = 107;
        public static string USER_CANCEL_INPUT_PIN = "User cancelled the input pin";

        public static int USER_CANCEL_SWIPE_CARD_CODE = 108;
        public static string USER_CANCEL_SWIPE_CARD = "User cancelled to swipe the card";

        public static int DEVICE_INITIALIZE_FAILURE_CODE = 109;
        public static string DEVICE_INITIALIZE_FAILURE = "Device Initialization failure";

        public static int TIME_OUT_FAILURE_CODE = 110;
        public static string TIME_OUT_FAILURE = "Timeout failure";

        public static int INVALID_KEY_TYPE_CODE = 111;
        public static string INVALID_KEY_TYPE = "Invalid Key type";

        public static int KEYVALUE_NULL_CODE = 112;
        public static string KEYVALUE_NULL = "Key value is Null";

        public static int INVALID_KEY_LENGTH_CODE = 113;
        public static string INVALID_KEY_LENGTH = "Invalid key length";

        public static int ERROR_LOADING_TMK1_CODE = 114;
        public static string ERROR_LOADING_TMK1 = "Error while loading TMK1";

        /// <summary>
        /// From here on the codes are negative (-115 to -127), while those above run from 101 to
        /// 114, so the sign of a code tells which block it comes from.
        /// </summary>
        public static int ERROR_LOADING_TMK2_CODE = -115;
        public static string ERROR_LOADING_TMK2 = "Error while loading TMK2";

        public static int ERROR_IN_GETTING_DEVICE_SERIAL_NUMBER_CODE = -116;
        public static string ERROR_IN_GETTING_DEVICE_SERIAL_NUMBER = "Error in getting the device serial number";

        public static int ERROR_IN_GETTING_DEVICE_NUMBER_CODE = -117;
        public static string ERROR_IN_GETTING_DEVICE_NUMBER = "Error in getting device number";

        public static int ERROR_IN_CONNECTION_CODE = -118;
        public static string ERROR_IN_CONNECTION = "Connection failure";

        public static int PIN_CANCELLED_CODE = -119;
        public static string PIN_CANCELLED = "Pin Cancelled";

        public static int INVALID_FORMAT_CODE = -120;
        public static string INVALID_FORMAT = "Invalid Format";

        public static int PIN_BLOCK_GENERATION_FAILED_CODE = -121;
        public static string PIN_BLOCK_GENERATION_FAILED = "Pin Block Generation Failed";

        public static int ERROR_ENTERING_PIN_CODE = -122;
        public static string ERROR_ENTERING_PIN = "Error while Entering Pin";

        public static int ENCRYPTION_NOT_ENABLED_CODE = -123;
        public static string ENCRYPTION_NOT_ENABLED = "Encryption not enabled";

        public static int ENCRYPTION_FAILED_CODE = -124;
        public static string ENCRYPTION_FAILED = "Encryption failed";

        public static int EXCEED_CHARACTER_LENGTH_CODE = -125;
        public static string EXCEED_CHARACTER_LENGTH = "Exceed Character Length";

        public static int ERROR_GET_PIN_REQUEST_CODE = -126;
        public static string ERROR_GET_PIN_REQUEST = "Failed to get PIN Request";

        public static int ERROR_GET_NOT_SWIPED_CODE = -127;
        public static string ERROR_GET_NOT_SWIPED_REQUEST = "Failed to swipe the card";
      
        /// <summary>
        /// code holds the status passed to the constructor; message holds the text returned by both
        /// Message and GetMessage.
        /// </summary>
        private int code;
        private string message; 

        public String GetMessage()
        {
            return this.message;
        }
        /// <summary>
        /// Because Message reads the same field, text set here after construction is what the
        /// exception reports from then on.
        /// </summary>
        public void SetMessage(string message)
        {
            this.message=message;
        }
        /// <summary>
        /// No message is passed to the base constructor, so this override is what makes the stored
        /// text the exception's message.
        /// </summary>
        public override string Message
        {
            get { return this.message; }
        }
        /// <summary>
        /// Both arguments are stored as given. Nothing checks that the status and the message come
        /// from the same pair above, and a null message makes Message return null.
        /// </summary>
        public IxdaraException(int status, string message)
        {
            this.code = status;
            this.message = message;
        }

      
    }
}
