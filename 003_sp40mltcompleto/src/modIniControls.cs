/*
 * Factory helpers that link Windows Forms controls to INI-backed CIniReference values through the
 * CTextbox, CCheckbox and CCombobox wrappers, plus a parser that splits delimited key/value text
 * into a two-column table. IniReference resolves an empty file name to modIni.DEF_INI before
 * initialising the reference.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;

namespace sp40_mlt_completo
{
    internal static class modIniControls
    {
        public const string CBX_STRING_FALSE = "0";
        public const string CBX_STRING_TRUE = "1";
        public const string CBX_STRING_MIX = "2";

        /// <summary>
        /// A control takes part in saving only while it is enabled.
        /// </summary>
        public static bool IsToSave(ref Control ctrl)
        {
            return ctrl.Enabled;
        }

        public static CIniReference IniReference(string section, ref string key, ref string defval, [Optional, DefaultParameterValue("")] ref string iniFile)
        {
            CIniReference functionReturnValue = new CIniReference();
            string file = Conversions.ToString(Interaction.IIf(Operators.CompareString(iniFile, "", false) == 0, modIni.DEF_INI, iniFile));
            functionReturnValue.Init(ref section, ref key, ref defval, ref file);
            return functionReturnValue;
        }

        /// <summary>
        /// The control is passed to Init through a Control variable and cast back, so a replacement
        /// assigned by Init reaches the caller and must still be a TextBox.
        /// </summary>
        public static object TxbCtrl(ref TextBox ctrl, ref CIniReference ini, [Optional, DefaultParameterValue(CTextbox.FilterEnum.FILTER_ALL)] ref CTextbox.FilterEnum filter)
        {
            CTextbox functionReturnValue = new CTextbox();
            Control argCTRL = ctrl;
            functionReturnValue.Init(ref argCTRL, ref ini, ref filter);
            ctrl = (TextBox)argCTRL;
            return functionReturnValue;
        }

        public static object CbxCtrl(ref CheckBox ctrl, ref CIniReference ini, [Optional, DefaultParameterValue("0")] ref string sFalse, [Optional, DefaultParameterValue("1")] ref string sTrue, [Optional, DefaultParameterValue("2")] ref string sMix)
        {
            CCheckbox functionReturnValue = new CCheckbox();
            Control argCTRL = ctrl;
            functionReturnValue.Init(ref argCTRL, ref ini);
            ctrl = (CheckBox)argCTRL;
            // The three state strings are assigned only after Init returns.
            functionReturnValue.StringFalse = sFalse;
            functionReturnValue.StringTrue = sTrue;
            functionReturnValue.StringMix = sMix;
            return functionReturnValue;
        }

        public static object ComboCtrl(ref ComboBox ctrl, ref CIniReference @ref, ref string @params)
        {
            CCombobox functionReturnValue = new CCombobox();
            Control argCTRL = ctrl;
            functionReturnValue.Init(ref argCTRL, ref @ref, ref @params);
            ctrl = (ComboBox)argCTRL;
            return functionReturnValue;
        }

        /// <summary>
        /// Fills table through the ref parameter and always returns null. Each pair splits at its
        /// first sepVal, and a pair without one fills both columns. Example: "a=1;b" becomes
        /// "a=1;b;" and yields rows [a,1] and [b,b], while "k=x=y" gives [k, x=y].
        /// </summary>
        public static object LoadTable(ref string[,] table, ref string args, [Optional, DefaultParameterValue("=")] ref string sepVal, [Optional, DefaultParameterValue(";")] ref string sepArg)
        {
            object functionReturnValue = default(object);
            // Appending a final separator means the last pair is followed by one, so the loop
            // reads it.
            if (Operators.CompareString(Strings.Right(args, 1), sepArg, false) != 0)
                args = args + sepArg;
            string pair = "";
            int eqPos = default(int);
            int semiColPos = default(int);
            int prevPos = default(int);
            int items = default(int);
            int index = default(int);

            items = modTools.CountSubstr(ref args, ref sepArg);
            // One row for each counted separator.
            table = new string[(items - 1) + 1, 2];
            index = 0;
            prevPos = 1;
            semiColPos = Strings.InStr(args, sepArg, CompareMethod.Binary);
            // The index < items test stops writing at the last row even if more separators are
            // found.
            while (semiColPos > 0 & index < items)
            {
                pair = Strings.Mid(args, prevPos, semiColPos - prevPos);
                eqPos = Strings.InStr(pair, sepVal, CompareMethod.Binary);
                if (eqPos > 0)
                {
                    table[index, 0] = Strings.Left(pair, eqPos - 1);
                    table[index, 1] = Strings.Mid(pair, eqPos + 1);
                }
                else
                {
                    table[index, 0] = pair;
                    table[index, 1] = pair;
                }
                index = index + 1;
                prevPos = semiColPos + 1;
                semiColPos = Strings.InStr(semiColPos + 1, args, sepArg, CompareMethod.Binary);
            }
            return functionReturnValue;
        }
    }
}
