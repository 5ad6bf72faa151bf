/*
 * Declares the exports of sp40libstd.dll, each returning an int, with ANSI strings passed by
 * reference so native code can fill them. ParameterEnum names integer parameter codes, and
 * GetParamName maps those codes to readable labels. WR_GetErrorDescription and WR_SetParam take
 * care of buffer sizing and trimming, so callers can pass plain strings. Unlike sp40wrap.dll,
 * whose status 0 means success in SP40LibClass, spGetErrorDescription is treated as successful
 * only when it returns 1.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace sp40_mlt_completo
{
    internal static class modSp40
    {
        public static string g_currImage;
        public static string FileRear;

        [DllImport("sp40libstd.dll", EntryPoint = "spInit", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spInit(int mode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string fileIni);

        [DllImport("sp40libstd.dll", EntryPoint = "spClose", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spClose(int mode);

        [DllImport("sp40libstd.dll", EntryPoint = "spTrace", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spTrace(int level, [MarshalAs(UnmanagedType.VBByRefStr)] ref string msg);

        [DllImport("sp40libstd.dll", EntryPoint = "spTraceSet", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spTraceSet(int mode, int tracelevel, int maxlen, [MarshalAs(UnmanagedType.VBByRefStr)] ref string fullpathname);

        [DllImport("sp40libstd.dll", EntryPoint = "spSetParam", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spSetParam(int paramCode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string paramValue);

        [DllImport("sp40libstd.dll", EntryPoint = "spReset", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spReset(int mode);

        /// <summary>
        /// ret_statusbuffer is written in place, so it must already be at least as long as any text
        /// the call returns; maxchars is passed by value beside it.
        /// </summary>
        [DllImport("sp40libstd.dll", EntryPoint = "spGetStatus", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spGetStatus(int mode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string ret_statusbuffer, int maxchars);

        /// <summary>
        /// ret_maxchars is by reference, unlike maxchars in spGetStatus, so its value can differ
        /// after the call.
        /// </summary>
        [DllImport("sp40libstd.dll", EntryPoint = "spScan", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spScan(int mode, int font, int timeout, [MarshalAs(UnmanagedType.VBByRefStr)] ref string ret_codeline, ref int ret_maxchars);

        [DllImport("sp40libstd.dll", EntryPoint = "spGetErrorDescription", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spGetErrorDescription(int errorCode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string ret_errorDescription);

        /// <summary>
        /// BitPerPixel, Height and Width are all by reference, so the call can pass values back
        /// through them as well as through filename.
        /// </summary>
        [DllImport("sp40libstd.dll", EntryPoint = "spGetBuffer", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spGetBuffer(int num, int typ, ref int BitPerPixel, ref int Height, ref int Width, [MarshalAs(UnmanagedType.VBByRefStr)] ref string filename);

        [DllImport("sp40libstd.dll", EntryPoint = "spEject", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spEject(int mode, int Pkt, int timeout);

        [DllImport("sp40libstd.dll", EntryPoint = "spMultiPageOpen", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spMultiPageOpen(int mode, int types);

        [DllImport("sp40libstd.dll", EntryPoint = "spMultiPageAppend", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spMultiPageAppend([MarshalAs(UnmanagedType.VBByRefStr)] ref string filename);

        [DllImport("sp40libstd.dll", EntryPoint = "spMultiPageClose", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int spMultiPageClose([MarshalAs(UnmanagedType.VBByRefStr)] ref string fileout);

        /// <summary>
        /// Single member, E_INIT_USB, with value 0.
        /// </summary>
        public enum InitModeEnum
        {
            E_INIT_USB = 0
        }

        /// <summary>
        /// Members are listed out of numeric order; only the values matter, and GetParamName
        /// switches on them after casting to int. PAR_NIL (-1) and PARAM_WAITINGDOCDONE (80) have
        /// no label there.
        /// </summary>
        public enum ParameterEnum
        {
            PAR_NIL = -1,
            PAR_IMAGEDIR = 37,
            PAR_FFRONT = 18,
            PAR_FBACK = 19,
            PAR_RESXFRONT = 32,
            PAR_IMGTYPEF = 33,
            PAR_IMGTYPEB = 34,
            PAR_QFRONT = 38,
            PAR_QBACK = 39,
            PAR_IMAGECOLOR = 36,
            PAR_CUT = 17,
            PAR_WINDX = 52,
            PAR_STARTX = 53,
            PAR_STARTY = 54,
            PAR_LENX = 55,
            PAR_LENY = 56,
            PAR_FASTEJECT = 20,
            PARAM_WAITINGDOCDONE = 80
        }

        /// <summary>
        /// Maps a parameter code to a display label. Any code without a case, including PAR_NIL and
        /// PARAM_WAITINGDOCDONE, yields "unknown!". paramCode is ref but is never assigned.
        /// </summary>
        private static string GetParamName(ref int paramCode)
        {
            string result = "unknown!";
            switch (paramCode)
            {
                case (int)ParameterEnum.PAR_IMAGEDIR:
                    result = "IMAGE DIRECTORY";
                    break;
                case (int)ParameterEnum.PAR_FFRONT:
                    result = "FRONT FILE NAME FORMAT";
                    break;
                case (int)ParameterEnum.PAR_FBACK:
                    result = "REAR FILE NAME FORMAT";
                    break;
                case (int)ParameterEnum.PAR_RESXFRONT:
                    result = "RESOLUTION";
                    break;
                case (int)ParameterEnum.PAR_IMGTYPEF:
                    result = "FRONT FILE FORMAT";
                    break;
                case (int)ParameterEnum.PAR_IMGTYPEB:
                    result = "REAR FILE FORMAT";
                    break;
                case (int)ParameterEnum.PAR_QFRONT:
                    result = "FRONT FILE SUBFORMAT";
                    break;
                case (int)ParameterEnum.PAR_QBACK:
                    result = "REAR FILE SUBFORMAT";
                    break;
                case (int)ParameterEnum.PAR_IMAGECOLOR:
                    result = "IMAGE COLOR";
                    break;
                case (int)ParameterEnum.PAR_CUT:
                    result = "CUT";
                    break;
                case (int)ParameterEnum.PAR_FASTEJECT:
                    result = "FAST EJECT";
                    break;
                case (int)ParameterEnum.PAR_WINDX:
                    result = "WINDOWING ALIGNMENT";
                    break;
                case (int)ParameterEnum.PAR_STARTX:
                    result = "WINDOWING START X";
                    break;
                case (int)ParameterEnum.PAR_STARTY:
                    result = "WINDOWING START Y";
                    break;
                case (int)ParameterEnum.PAR_LENX:
                    result = "WINDOWING LEN X";
                    break;
                case (int)ParameterEnum.PAR_LENY:
                    result = "WINDOWING LEN Y";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reserves 80 spaces for the native call to fill, because a by-reference string can only
        /// receive as much text as its length. On status 1 the text is trimmed and its last
        /// character dropped, so the trimmed text must hold at least one character. Any other
        /// status returns a fixed message instead. code is never changed despite being ref.
        /// </summary>
        public static string WR_GetErrorDescription(ref int code)
        {
            string result = Strings.Space(80);
            int status = spGetErrorDescription(code, ref result);
            if (status == 1)
            {
                result = Strings.Trim(result);
                result = Strings.Left(result, Strings.Len(result) - 1);
            }
            else
            {
                result = "get error description failed!";
            }
            return result;
        }

        /// <summary>
        /// Trims paramValue into a local and passes that, so neither the trimming nor anything the
        /// native call writes back reaches the caller's string. The native status is returned
        /// unchanged.
        /// </summary>
        public static int WR_SetParam(ref int paramCode, ref string paramValue)
        {
            string trimmedValue = Strings.Trim(paramValue);
            return spSetParam(paramCode, ref trimmedValue);
        }
    }
}
