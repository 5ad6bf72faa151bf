/*
 * Builds a table of scanner settings, each pairing an INI-backed CIniReference with a modSp40
 * device parameter id, and pushes those settings to the device. LoadConfiguration must run first:
 * it creates every reference from the INI sections WINDOWING, IMAGE, IMAGES and TRACK, reads the
 * cut amount into a plain string, and then calls LoadIndexes to attach the ids.
 * ResetConfiguration, SaveConfiguration and ApplyConfiguration all walk only the slots strictly
 * between the E_BEGIN and E_END sentinels. ApplyConfiguration sends each selected value through
 * modSp40.WR_SetParam, and swaps in the cut amount when cutting is switched on.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace sp40_mlt_completo
{
    internal static class modConfig
    {
        private const string SP40DEMO_SECTION = "SP40 DEMO";

        public const string FRONT_NAME = "front_%04d";
        public const string BACK_NAME = "back_%04d";

        /// <summary>
        /// Cut amount read straight from the INI at load time rather than through a CIniReference,
        /// so Undo and Apply never touch it; ApplyConfiguration sends it in place of the CUT flag
        /// when that flag is 1.
        /// </summary>
        private static string iCUTVALUE;

        /// <summary>
        /// Sized 19 so that every ParamsEnum value from E_BEGIN (0) to E_END (18) is a valid index;
        /// slots 0 and 18 are sentinels that are never filled, and every loop here skips them.
        /// </summary>
        public static ParameterType[] @params = new ParameterType[19 - 1 + 1];

        /// <summary>
        /// One table entry: value holds the setting, and index names the device parameter it is
        /// sent as; PAR_NIL marks an entry that CountToApply and ApplyConfiguration leave out.
        /// </summary>
        public struct ParameterType
        {
            public CIniReference value;
            public modSp40.ParameterEnum index;
        }

        /// <summary>
        /// Slot numbers into params; a new setting must go between E_BEGIN and E_END, with the
        /// array size raised to match and an index assigned in LoadIndexes.
        /// </summary>
        public enum ParamsEnum
        {
            E_BEGIN,
            E_IMAGE_DIRECTORY,
            E_DOC_STARTX,
            E_DOC_STARTY,
            E_DOC_WIDTH,
            E_DOC_HEIGHT,
            E_FRONT_DPI,
            E_FRONT_TYPE,
            E_FRONT_COLOR,
            E_FRONT_JPEG_QUALITY,
            E_FRONTNAME,
            E_REAR_DPI,
            E_REAR_TYPE,
            E_REAR_COLOR,
            E_REAR_JPEG_QUALITY,
            E_BACKNAME,
            E_CUT,
            E_FASTEJECT,
            E_END
        }

        public static string GetCurrentFileIni()
        {
            return modIni.DEF_INI;
        }

        public static void LoadConfiguration()
        {
            string section;
            string key;
            string defval;
            // Left empty so that IniReference falls back to modIni.DEF_INI for every key.
            string iniFile = "";

            key = "XSTART";
            defval = "0";
            @params[(int)ParamsEnum.E_DOC_STARTX].value = modIniControls.IniReference("WINDOWING", ref key, ref defval, ref iniFile);
            key = "YSTART";
            defval = "0";
            @params[(int)ParamsEnum.E_DOC_STARTY].value = modIniControls.IniReference("WINDOWING", ref key, ref defval, ref iniFile);
            key = "XLEN";
            defval = "0";
            @params[(int)ParamsEnum.E_DOC_WIDTH].value = modIniControls.IniReference("WINDOWING", ref key, ref defval, ref iniFile);
            key = "YLEN";
            defval = "0";
            @params[(int)ParamsEnum.E_DOC_HEIGHT].value = modIniControls.IniReference("WINDOWING", ref key, ref defval, ref iniFile);

            key = "DIRECTORY";
            defval = ".\\";
            @params[(int)ParamsEnum.E_IMAGE_DIRECTORY].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);

            // Part IMAGE/FRONT
            key = "DPI";
            defval = "300";
            @params[(int)ParamsEnum.E_FRONT_DPI].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);
            key = "FRONT";
            defval = "2";
            @params[(int)ParamsEnum.E_FRONT_TYPE].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);
            key = "COLOURS";
            defval = "2";
            @params[(int)ParamsEnum.E_FRONT_COLOR].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);
            key = "SUBFORMATFRONT";
            defval = "80";
            // Both JPEG quality keys are read from section IMAGES, whereas the other image keys
            // use IMAGE.
            @params[(int)ParamsEnum.E_FRONT_JPEG_QUALITY].value = modIniControls.IniReference("IMAGES", ref key, ref defval, ref iniFile);
            // Rear DPI takes the front DPI reference instead of reading its own key; its index is
            // PAR_NIL, so only the front entry is ever sent to the device.
            @params[(int)ParamsEnum.E_REAR_DPI].value = @params[(int)ParamsEnum.E_FRONT_DPI].value;

            // Part IMAGE/BACK
            key = "REAR";
            defval = "2";
            @params[(int)ParamsEnum.E_REAR_TYPE].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);
            // Rear colour mirrors front colour the same way and is likewise never sent on its own.
            @params[(int)ParamsEnum.E_REAR_COLOR].value = @params[(int)ParamsEnum.E_FRONT_COLOR].value;
            key = "SUBFORMATREAR";
            defval = "80";
            @params[(int)ParamsEnum.E_REAR_JPEG_QUALITY].value = modIniControls.IniReference("IMAGES", ref key, ref defval, ref iniFile);

            // Part IMAGE/NAME
            key = "FORMATNAMEFRONT";
            defval = FRONT_NAME;
            @params[(int)ParamsEnum.E_FRONTNAME].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);
            key = "FORMATNAMEREAR";
            defval = BACK_NAME;
            @params[(int)ParamsEnum.E_BACKNAME].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);

            // Part IMAGE/CUT
            key = "CUT";
            defval = "0";
            @params[(int)ParamsEnum.E_CUT].value = modIniControls.IniReference("IMAGE", ref key, ref defval, ref iniFile);
            section = "IMAGE";
            key = "CUTVALUE";
            defval = "15";
            // Read once as plain text from the shared INI, with 15 as the default.
            iCUTVALUE = modIni.GetStringParam(ref section, ref key, ref defval, ref modIni.DEF_INI);

            key = "FASTEJECT";
            defval = "0";
            @params[(int)ParamsEnum.E_FASTEJECT].value = modIniControls.IniReference("TRACK", ref key, ref defval, ref iniFile);

            // Ids are attached after the references exist; ApplyConfiguration relies on both
            // fields of each entry.
            LoadIndexes();
        }

        private static void LoadIndexes()
        {
            @params[(int)ParamsEnum.E_IMAGE_DIRECTORY].index = modSp40.ParameterEnum.PAR_IMAGEDIR;
            @params[(int)ParamsEnum.E_FRONTNAME].index = modSp40.ParameterEnum.PAR_FFRONT;
            @params[(int)ParamsEnum.E_BACKNAME].index = modSp40.ParameterEnum.PAR_FBACK;
            @params[(int)ParamsEnum.E_CUT].index = modSp40.ParameterEnum.PAR_CUT;
            @params[(int)ParamsEnum.E_FASTEJECT].index = modSp40.ParameterEnum.PAR_FASTEJECT;
            @params[(int)ParamsEnum.E_DOC_STARTX].index = modSp40.ParameterEnum.PAR_STARTX;
            @params[(int)ParamsEnum.E_DOC_STARTY].index = modSp40.ParameterEnum.PAR_STARTY;
            @params[(int)ParamsEnum.E_DOC_WIDTH].index = modSp40.ParameterEnum.PAR_LENX;
            @params[(int)ParamsEnum.E_DOC_HEIGHT].index = modSp40.ParameterEnum.PAR_LENY;
            @params[(int)ParamsEnum.E_FRONT_DPI].index = modSp40.ParameterEnum.PAR_RESXFRONT;
            @params[(int)ParamsEnum.E_FRONT_TYPE].index = modSp40.ParameterEnum.PAR_IMGTYPEF;
            @params[(int)ParamsEnum.E_FRONT_COLOR].index = modSp40.ParameterEnum.PAR_IMAGECOLOR;
            @params[(int)ParamsEnum.E_FRONT_JPEG_QUALITY].index = modSp40.ParameterEnum.PAR_QFRONT;
            // Rear DPI and rear colour get PAR_NIL because they only mirror the front values taken
            // at load time.
            @params[(int)ParamsEnum.E_REAR_DPI].index = modSp40.ParameterEnum.PAR_NIL;
            @params[(int)ParamsEnum.E_REAR_TYPE].index = modSp40.ParameterEnum.PAR_IMGTYPEB;
            @params[(int)ParamsEnum.E_REAR_COLOR].index = modSp40.ParameterEnum.PAR_NIL;
            @params[(int)ParamsEnum.E_REAR_JPEG_QUALITY].index = modSp40.ParameterEnum.PAR_QBACK;
        }

        public static void ResetConfiguration()
        {
            for (int i = (int)ParamsEnum.E_BEGIN + 1; i <= (int)ParamsEnum.E_END - 1; i += 1)
                modConfig.@params[i].value.Undo();
        }

        public static void SaveConfiguration()
        {
            for (int i = (int)ParamsEnum.E_BEGIN + 1; i <= (int)ParamsEnum.E_END - 1; i += 1)
                modConfig.@params[i].value.Apply();
        }

        /// <summary>
        /// Counts entries that report IsChanged and have a device id, the same test
        /// ApplyConfiguration uses without Force; a count of zero lets it return before any call to
        /// the device.
        /// </summary>
        private static int CountToApply()
        {
            int functionReturnValue = 0;
            for (int i = (int)ParamsEnum.E_BEGIN + 1; i <= (int)ParamsEnum.E_END - 1; i += 1)
            {
                if (modConfig.@params[i].value.IsChanged && modConfig.@params[i].index != modSp40.ParameterEnum.PAR_NIL)
                    functionReturnValue = functionReturnValue + 1;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// When Force is true, every entry with a device id is sent whether changed or not; when it
        /// is false and nothing has changed, the method returns at once.
        /// </summary>
        public static void ApplyConfiguration([Optional, DefaultParameterValue(false)] ref bool Force)
        {
            int index;
            string value;

            if (!(Force))
            {
                if (CountToApply() == 0)
                {
                    return;
                }
            }
            for (int i = (int)ParamsEnum.E_BEGIN + 1; i <= (int)ParamsEnum.E_END - 1; i += 1)
            {
                // The non-short-circuit | still reads IsChanged when Force is true; the PAR_NIL
                // test keeps mirror entries out either way.
                if ((modConfig.@params[i].value.IsChanged | Force) && modConfig.@params[i].index != modSp40.ParameterEnum.PAR_NIL)
                {
                    index = (int)modConfig.@params[i].index;
                    if (modConfig.@params[i].index == modSp40.ParameterEnum.PAR_CUT)
                    {
                        // With CUT = 1 the device receives iCUTVALUE (e.g. "15") instead of "1";
                        // any other CUT value, such as 0, is sent as its own text.
                        if (modConfig.@params[i].value.IntValue == 1)
                        {
                            modSp40.WR_SetParam(ref index, ref iCUTVALUE);
                        }
                        else
                        {
                            value = modConfig.@params[i].value.StringValue;
                            modSp40.WR_SetParam(ref index, ref value);
                        }
                    }
                    else
                    {
                        value = modConfig.@params[i].value.StringValue;
                        modSp40.WR_SetParam(ref index, ref value);
                    }
                    // WR_SetParam takes the id by ref, so whatever it leaves in index is stored
                    // back as the entry's id.
                    modConfig.@params[i].index = (modSp40.ParameterEnum)index;
                }
            }
        }
    }
}
