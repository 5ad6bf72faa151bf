/*
 * Binds managed code to native fingerprint libraries through P/Invoke, with constants, enums and
 * structures that mirror their native values. The scanner declarations in FutronicsWrapper use
 * StdCall and revolve around a device handle: ftrScanOpenDevice or ftrScanOpenDeviceOnInterface
 * yields it, most capture, option and memory calls take it, and ftrScanCloseDevice is the matching
 * close. Image data never becomes a managed array here; each IntPtr buffer is unmanaged memory the
 * caller allocates, passes in and frees, and the native side reads or writes it. Frame buffers and
 * frame-parameter pointers also fit the math, WSQ and template SDK declarations. MorphoWrapper
 * declares a separate Cdecl device family that returns int status codes.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace ftrScanCom.Interop
{
    #region Futronic's Wrapper

    // -----------------------------------------------------------------------------
    // Module       : ftrScanAPI_Ex.cs
    //
    // Description  :
    //     The ftrScanAPI_Ex.cs module provides a set of functions to access ftrScanAPI.dll
    //     and use all of the Futronic FS80 fingerprint scanner's functionality.
    //
    // -----------------------------------------------------------------------------

    /// <summary>
    /// This module describes services used by reading of a fingerprint device.
    /// </summary>
    internal static class FutronicsWrapper
    {
        /// <summary>
        /// Library names carry no extension, and the runtime resolves each one only when a function
        /// bound to it is first called. A missing library therefore surfaces as
        /// DllNotFoundException at that first call, not at startup.
        /// </summary>
        private const string FTR_SCAN_API = "ftrScanApi";
        private const string FTR_MATH_API = "ftrMathApi";
        private const string FTR_WSQ_API = "ftrWSQ";
        private const string FTR_ANSI_SDK = "ftrAnsiSdk";
        #region Last Error codes

        /// <summary>
        /// Kept as uint so they compare directly with the value ftrScanGetLastError returns; the
        /// small codes run from 1 to 6, while FTR_ERROR_EMPTY_FRAME sits apart from them.
        /// </summary>
        internal const uint FTR_ERROR_EMPTY_FRAME = 0x000010D2;
        internal const uint FTR_ERROR_MOVABLE_FINGER = 0x00000001;
        internal const uint FTR_ERROR_NO_FRAME = 0x00000002;
        internal const uint FTR_ERROR_USER_CANCELED = 0x00000003;
        internal const uint FTR_ERROR_HARDWARE_INCOMPATIBLE = 0x00000004;
        internal const uint FTR_ERROR_FIRMWARE_INCOMPATIBLE = 0x00000005;
        internal const uint FTR_ERROR_INVALID_AUTHORIZATION_CODE = 0x00000006;

        #endregion
        #region Options

        /// <summary>
        /// Bit flags that can be ORed together, for example FAST_FINGER_DETECT_METHOD |
        /// INVERT_IMAGE gives 0x02 | 0x40 = 0x42. FTR_OPTIONS_CHECK_FAKE_REPLICA and
        /// FTR_OPTIONS_DETECT_FAKE_FINGER share bit 0x01, so setting either one sets the same bit.
        /// </summary>
        internal const int FTR_OPTIONS_CHECK_FAKE_REPLICA = 0x00000001;
        internal const int FTR_OPTIONS_DETECT_FAKE_FINGER = 0x00000001;
        internal const int FTR_OPTIONS_FAST_FINGER_DETECT_METHOD = 0x00000002;
        internal const int FTR_OPTIONS_RECEIVE_LONG_IMAGE = 0x00000004;
        internal const int FTR_OPTIONS_RECEIVE_FAKE_IMAGE = 0x00000008;
        internal const int FTR_OPTIONS_SCALE_IMAGE = 0x00000010;
        internal const int FTR_OPTIONS_IMPROVE_IMAGE = 0x00000020;
        internal const int FTR_OPTIONS_INVERT_IMAGE = 0x00000040;

        #endregion
        #region ftrScan.dll Interface

        /// <summary>
        /// Each bool return in this file uses the default marshalling as a 4-byte Win32 BOOL, and
        /// SetLastError = true lets Marshal.GetLastWin32Error read the OS error code right after
        /// the call. The handle returned here is a bare IntPtr, not a SafeHandle, so nothing closes
        /// it automatically.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern IntPtr ftrScanOpenDevice();

        //Forces the library to use a given interface during all following ftrScanOpenDevice() calls.
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern IntPtr ftrScanOpenDeviceOnInterface(int nInterface);


        /// <summary>
        /// Pairs with ftrScanOpenDevice and ftrScanOpenDeviceOnInterface, the only declarations
        /// here that produce a handle.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern void ftrScanCloseDevice(IntPtr ftrHandle);

        /// <summary>
        /// dwMask and dwFlags are uint while the FTR_OPTIONS_ constants are int, so option values
        /// need a cast when passed. ftrScanGetOptions hands the current flags back through its ref
        /// uint.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSetOptions(IntPtr ftrHandle, uint dwMask, uint dwFlags);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetOptions(IntPtr ftrHandle, ref uint lpdwFlags);

        /// <summary>
        /// CharSet.Ansi here and on ftrScanGetInterfaces controls how string or char fields of the
        /// passed structures are marshalled; the other declarations keep the default.
        /// </summary>
        [DllImport(FTR_SCAN_API, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetDeviceInfo(IntPtr ftrHandle, FTRSCAN_DEVICE_INFO pDeviceInfo);

        [DllImport(FTR_SCAN_API, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetInterfaces(ref FTRSCAN_INTERFACES_LIST pInterfaceList);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrSetBaseInterface(int nBaseInterface);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern int ftrGetBaseInterfaceNumber();

        /// <summary>
        /// Only a pointer to one sbyte crosses the boundary. To pass a file name, the caller passes
        /// ref to the first element of a null-terminated sbyte array, which stays in place for the
        /// duration of the call.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrSetLoggingFacilityLevel(uint dwLogMask, uint dwLogLevel, ref sbyte lpFileName);

        /// <summary>
        /// Returns the library's own error code, which is the value to compare with the FTR_ERROR_
        /// constants above.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern uint ftrScanGetLastError();

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern void ftrScanSetLastError(uint dwErrCode);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetVersion(IntPtr ftrHandle, ref FTRSCAN_VERSION_INFO pVersionInfo);

        /// <summary>
        /// A ref bool is marshalled as a 4-byte BOOL, just like the bool return;
        /// ftrScanGetDiodesStatus uses the same form for both diode flags.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanIsScannerFeaturePresent(IntPtr ftrHandle, int nScannerFeature, ref bool pIsPresent);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetFakeReplicaInterval(ref double pdblMinFakeReplicaValue, ref double pdblMaxFakeReplicaValue);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern void ftrScanSetFakeReplicaInterval(double dblMinFakeReplicaValue, double dblMaxFakeReplicaValue);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetLFDParameters(ref FTRSCAN_LFD_CONSTANTS pLFDParameters);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSetLFDParameters(ref FTRSCAN_LFD_CONSTANTS pLFDParameters);

        /// <summary>
        /// pOutBuffer is untyped, so the caller must know its required size and layout for the
        /// chosen dwParamCode.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetScanParameters(IntPtr ftrHandle, uint dwParamCode, IntPtr pOutBuffer);

        /// <summary>
        /// The image calls below write into pBuffer without any length argument, so the buffer has
        /// to be allocated ahead of time. This call reports the image size through ref, and
        /// ftrScanGetRawImageSize plays the same role for the raw variant.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetImageSize(IntPtr ftrHandle, ref FTRSCAN_IMAGE_SIZE pImageSize);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern bool ftrScanGetImage(IntPtr ftrHandle, Int32 nDose, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetImage2(IntPtr ftrHandle, Int32 nDose, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetFuzzyImage(IntPtr ftrHandle,IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetBacklightImage(IntPtr ftrHandle, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetDarkImage(IntPtr ftrHandle, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetImageByVariableDose(IntPtr ftrHandle, int nVariableDose, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGet4in1Image(IntPtr ftrHandle, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetRawImageSize(IntPtr ftrHandle, ref FTRSCAN_IMAGE_SIZE pImageSize);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetRawImageByVariableDose(IntPtr ftrHandle, int nVariableDose, IntPtr pBuffer);

        /// <summary>
        /// pFrameParameters is a pointer to caller-allocated memory rather than a typed struct, so
        /// the caller owns and frees it. ftrScanGetFrame, ftrMathScanFrameNfIQ and
        /// ftrWSQ_FromRAWImage all take the same pairing of an image buffer and a parameters
        /// pointer.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanIsFingerPresent(IntPtr ftrHandle, IntPtr pFrameParameters);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern bool ftrScanGetFrame(IntPtr ftrHandle, IntPtr pBuffer, IntPtr pFrameParameters);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSave7Bytes(IntPtr ftrHandle, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanRestore7Bytes(IntPtr ftrHandle, IntPtr pBuffer);

        /// <summary>
        /// The size query precedes ftrScanSaveExtMemory and ftrScanRestoreExtMemory, which take
        /// nOffset and nCount within that size; the firmware memory calls follow the same size,
        /// offset and count pattern.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetExtMemorySize(IntPtr ftrHandle, ref Int32 pnSize);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSaveExtMemory(IntPtr ftrHandle, IntPtr pBuffer, Int32 nOffset, Int32 nCount);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanRestoreExtMemory(IntPtr ftrHandle, IntPtr pBuffer, Int32 nOffset, Int32 nCount);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetSerialNumber(IntPtr ftrHandle, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSaveSerialNumber(IntPtr ftrHandle, IntPtr pReserved);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetFirmwareMemorySize(IntPtr ftrHandle, ref Int32 pnSize);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSaveFirmwareMemory(IntPtr ftrHandle, IntPtr pBuffer, Int32 nOffset, Int32 nCount);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanRestoreFirmwareMemory(IntPtr ftrHandle, IntPtr pBuffer, Int32 nOffset,  Int32 nCount);

        /// <summary>
        /// Both calibration constants come back through ref byte, and
        /// ftrScanStoreCalibrationConstants takes them by value in the same order, so values that
        /// were read can be passed straight back.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetCalibrationConstants(IntPtr ftrHandle, ref byte pbyIRConst, ref byte pbyFuzzyConst);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanStoreCalibrationConstants(IntPtr ftrHandle, byte byIRConst, byte byFuzzyConst, bool bBurnToFlash);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetFakeReplicaParameters(IntPtr ftrHandle, ref FTRSCAN_FAKE_REPLICA_PARAMETERS pFakeReplicaParams);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetFakeReplicaBuffer(IntPtr ftrHandle, ref FTRSCAN_FAKE_REPLICA_BUFFER pFakeReplicaBuffer);

        /// <summary>
        /// The authorization code and data buffers are raw pointers with no length passed, so each
        /// must point to caller memory of the size the library expects.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSetNewAuthorizationCode(IntPtr ftrHandle, IntPtr pSevenBytesAuthorizationCode);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSaveSecret7Bytes(IntPtr ftrHandle, IntPtr pSevenBytesAuthorizationCode, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanRestoreSecret7Bytes(IntPtr ftrHandle, IntPtr pSevenBytesAuthorizationCode, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSetDiodesStatus(IntPtr ftrHandle, byte byGreenDiodeStatus, byte byRedDiodeStatus);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanGetDiodesStatus(IntPtr ftrHandle, ref bool pbIsGreenDiodeOn, ref bool pbIsRedDiodeOn);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSave7ControlBytes(IntPtr ftrHandle, IntPtr pBuffer, bool bBurnToFlash);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanRestore7ControlBytes(IntPtr ftrHandle, IntPtr pBuffer);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrSweepGetSlice(IntPtr ftrHandle, IntPtr pBuffer);

        /// <summary>
        /// nSlices tells the library how many slices to write into pBuffer, so pBuffer must hold
        /// that many of the slices ftrSweepGetSlice returns one at a time.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrSweepGetMultipleSlices(IntPtr ftrHandle, int nSlices, IntPtr pBuffer);

        /// <summary>
        /// Unlike most buffer calls here, both directions carry explicit lengths, so
        /// nReadBufferLength states the read buffer's capacity.
        /// </summary>
        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrBlackfinDataExchange(IntPtr ftrHandle, IntPtr pWriteBuffer, int nWriteBufferLength, IntPtr pReadBuffer, int nReadBufferLength);

        [DllImport(FTR_SCAN_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrScanSetProperty(IntPtr ftrHandle, int nProperty, ref FTRSCAN_PROPERTY_LFD_LEVEL dwLfdLevel);

        #endregion

        #region Define FTRScan Math API
        /// <summary>
        /// Two values come back through out parameters, the value in nNfiq and a separate bErrNfiq
        /// flag, apart from the bool return; out bool is again a 4-byte BOOL.
        /// </summary>
        [DllImport(FTR_MATH_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrMathScanFrameNfIQ(IntPtr ftrHandle, IntPtr pBuffer, IntPtr pFrameParameters, out uint nNfiq, out bool bErrNfiq);

        /// <summary>
        /// Takes the raw image pointer and parameters pointer plus the output buffer ftrWSQbuf,
        /// whose length is not passed.
        /// </summary>
        [DllImport(FTR_WSQ_API, CallingConvention = CallingConvention.StdCall,SetLastError = true)]
        internal static extern bool ftrWSQ_FromRAWImage(IntPtr ftrHandle, IntPtr RAWbuf, IntPtr ftrImPar, IntPtr ftrWSQbuf);
        #endregion

        #region Defines FAS SDK

        /// <summary>
        /// byFingerPosition is a plain int that IENGINE_FINGER_POSITION values fit.
        /// pnOutTemplateSize is passed by ref, so the native side can both read and update it while
        /// writing pOutTemplate.
        /// </summary>
        [DllImport(FTR_ANSI_SDK, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern bool ftrAnsiSdkCreateTemplate(IntPtr ftrHandle,
                                                                    int byFingerPosition, 
                                                                    IntPtr pOutImageBuffer, 
                                                                    IntPtr pOutTemplate, 
                                                                    ref int pnOutTemplateSize);

        /// <summary>
        /// pnInOutTemplateSize travels by ref in both directions, so it is set before the call and
        /// read again afterwards.
        /// </summary>
        [DllImport(FTR_ANSI_SDK, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern bool ftrAnsiSdkConvertAnsiTemplateToIso(IntPtr pTemplateANSI, 
                                                                        IntPtr pTemplateIso, 
                                                                        ref int pnInOutTemplateSize);

        /// <summary>
        /// The match value comes back as a float through ref, separate from the bool return.
        /// </summary>
        [DllImport(FTR_ANSI_SDK, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern bool ftrAnsiSdkMatchTemplates(IntPtr pProbeTemplate, 
                                                              IntPtr pGaleryTemplate, 
                                                              ref float pfOutResult);
        #endregion
    }

    /// <summary>
    /// Right-hand fingers are numbered 1 to 5 and left-hand fingers 6 to 10, the reverse of
    /// FingerIndex, where LEFT_THUMB is 1. A plain integer cast turns FingerIndex.LEFT_THUMB (1)
    /// into RIGHT_THUMB, so only matching by name keeps the hand.
    /// </summary>
    internal enum IENGINE_FINGER_POSITION
    {
        UNKNOWN_FINGER = 0,
        RIGHT_THUMB = 1,
        RIGHT_INDEX = 2,
        RIGHT_MIDDLE = 3,
        RIGHT_RING = 4,
        RIGHT_LITTLE = 5,
        LEFT_THUMB = 6,
        LEFT_INDEX = 7,
        LEFT_MIDDLE = 8,
        LEFT_RING = 9,
        LEFT_LITTLE =	10
    }

    /// <summary>
    /// Implicit numbering gives LIVE_SCAN_ROLLED 1, NONLIVE_SCAN_PLAIN 2, NONLIVE_SCAN_ROLLED 3 and
    /// SWIPE 4, while LIVE_SCAN_CONTACTLESS jumps to 9, leaving 5 to 8 unnamed.
    /// </summary>
    internal enum IENGINE_IMPRESSION_TYPE
    {
        TYPE_LIVE_SCAN_PLAIN		=	0,
        TYPE_LIVE_SCAN_ROLLED,
        TYPE_NONLIVE_SCAN_PLAIN,
        TYPE_NONLIVE_SCAN_ROLLED,
        TYPE_SWIPE,
        TYPE_LIVE_SCAN_CONTACTLESS = 9
    }

    /// <summary>
    /// Sequential by default, and the char field makes it non-blittable and marshalled as a 1-byte
    /// ANSI char. Offsets are angle 0, x 2 after one padding byte, y 4 and type 6, and the 2-byte
    /// alignment gives Marshal.SizeOf 8.
    /// </summary>
    internal struct IENGINE_MINUTIAE
    {
        internal byte	angle;
        internal ushort	x;
        internal ushort	y;
        internal char	type;
    }

    /// <summary>
    /// Values run from 0 to 4 in declaration order, so inserting a member would shift every later
    /// value.
    /// </summary>
    internal enum IENGINE_SORT_ORDER
    {
        SORT_NONE = 0,
        SORT_X_ASC,
        SORT_X_DESC,
        SORT_Y_ASC,
        SORT_Y_DESC
    }


    /// <summary>
    /// Implicit numbering gives ANSI_TEMPLATE 0, ISO_TEMPLATE 1 and ILO_SID_TEMPLATE 2.
    /// </summary>
    internal enum IENGINE_TEMPLATE_FORMAT
    {
        ANSI_TEMPLATE	=	0,
        ISO_TEMPLATE,
        ILO_SID_TEMPLATE
    }

    /// <summary>
    /// Implicit values reach 5 at PARAM_FINGER_VIEW_COUNT, then PARAM_FINGER_POSITION restarts at
    /// 10, making PARAM_IMPRESSION_TYPE 11 and PARAM_FINGER_QUALITY 12; 6 to 9 have no name.
    /// </summary>
    internal enum IENGINE_TEMPLATE_PARAMETER
    {
        PARAM_PRODUCT_OWNER						=	0,
        PARAM_PRODUCT_VERSION,
        PARAM_TEMPLATE_SIZE,
        PARAM_CAPTURE_EQUIPMENT_COMPLIANCE,
        PARAM_CAPTURE_EQUIPMENT_ID,
        PARAM_FINGER_VIEW_COUNT,
        PARAM_FINGER_POSITION	=	10,
        PARAM_IMPRESSION_TYPE,
        PARAM_FINGER_QUALITY
    }

    /// <summary>
    /// Two sequential 32-bit ints, 8 bytes in all, with Major first.
    /// </summary>
    internal struct IENGINE_VERSION
    {
        internal int	Major;
        internal int	Minor;
    }

    #endregion

    #region Morpho's Wrapper
    /// <summary>
    /// Uses Cdecl, unlike the StdCall scanner declarations, and returns int status codes instead of
    /// bool. StringBuilder parameters are marshalled as ANSI and written in place with no length
    /// given, so each needs enough Capacity before the call. VerifyWithLiveFinger, VerifyWithUser
    /// and comp_snfiq omit SetLastError, so these calls do not refresh Marshal.GetLastWin32Error.
    /// </summary>
    internal static class MorphoWrapper
    {
        const string MORPHO_DLL = "MorphoDLL";
        const string SNFIQ_DLL = "Snfiq";

        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int OpenDevice(int param_int);

        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int IntializeUSBDevice(int param_int, StringBuilder device_number);

        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int GetUSBDeviceName(int param_int,StringBuilder device_serial_no, StringBuilder device_serial_properties);

        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int OpenUSBDevice(int param_int, StringBuilder device_serial_no);

        /// <summary>
        /// datasize travels by ref, so it is set before the call and read after it;
        /// FPCaptureEnrolment carries two such buffer-and-size pairs.
        /// </summary>
        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int FPCapture(IntPtr fpdata, ref int datasize);

        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int FPCaptureEnrolment(IntPtr pArray, ref int nSize, IntPtr imgArray, ref int imgSize);

        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VerifyWithLiveFinger(IntPtr pArray, int Tlenght, ref int Result);

        /// <summary>
        /// Takes two buffers, each with its length, and returns the comparison through ref int
        /// Result, separate from the int status.
        /// </summary>
        [DllImport(MORPHO_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VerifyWithUser(IntPtr p1Array, int p1lenght, IntPtr p2Array, int p2lenght, ref int Result);

        /// <summary>
        /// Results come back through ref int onfiq and ref float oconf, while idata points to image
        /// data described by iw, ih, id and ippi.
        /// </summary>
        [DllImport(SNFIQ_DLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int comp_snfiq(ref int onfiq, ref float oconf, IntPtr idata, int iw, int ih, int id, int ippi);
    }
    #endregion
}
