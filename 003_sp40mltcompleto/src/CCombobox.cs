/*
 * Binds a ComboBox to a CIniReference through a two-column table. Init first fills the list from
 * params, then attaches the reference and selects the row whose stored value matches it. Picking
 * an item writes that row's stored column to the reference. OnChanged from the reference selects
 * again by stored value. List item indexes and m_table row indexes must stay aligned, because
 * OnGet and OnSet translate between them by position.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Compatibility.VB6;

namespace sp40_mlt_completo
{
	internal partial class CCombobox
	{

        private ComboBox _m_ctrl;
        /// <summary>
        /// Moves the SelectedIndexChanged subscription to the new control, so only it writes to the
        /// reference.
        /// </summary>
        private ComboBox m_ctrl
        {
            get
            {
                return _m_ctrl;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_m_ctrl != null)
                {
                    _m_ctrl.SelectedIndexChanged -= m_ctrl_SelectedIndexChanged;
                }
                _m_ctrl = value;
                if (_m_ctrl != null)
                {
                    _m_ctrl.SelectedIndexChanged += m_ctrl_SelectedIndexChanged;
                }
            }
        }
        private CIniReference _m_ref;
        /// <summary>
        /// Moves the OnChanged subscription to the new reference, so only it drives the selection.
        /// </summary>
        private CIniReference m_ref
        {
            get
            {
                return _m_ref;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_m_ref != null)
                {
                    _m_ref.OnChanged -= m_ref_OnChanged;
                }
                _m_ref = value;
                if (_m_ref != null)
                {
                    _m_ref.OnChanged += m_ref_OnChanged;
                }
            }
        }
        /// <summary>
        /// Row i matches list item i; column 0 holds the shown text and column 1 the stored value.
        /// </summary>
        private string[,] m_table;

        /// <summary>
        /// Returns the first list item whose text matches key exactly (case-sensitive binary
        /// compare), or -1 when no item matches.
        /// </summary>
        private int InList(ref string key)
        {
            int i = 0;

            int loopTo = m_ctrl.Items.Count - 1;
            for (i = 0; i <= loopTo; i++)
            {
                if (Operators.CompareString(key, Support.GetItemString(this.m_ctrl, i), false) == 0)
                {
                    return i;
                }
            }

            return -1;
        }


        /// <summary>
        /// Uses the selected index as a row number in m_table; with no selection the stored value
        /// is "".
        /// </summary>
        private string OnGet()
        {

            if (m_ctrl.SelectedIndex < 0)
            {
                return "";
            }
            else
            {
                return m_table[m_ctrl.SelectedIndex, 1];
            }
        }

        /// <summary>
        /// The list must be filled before the reference is attached and read, because ReadReference
        /// selects by row index. If the selection changes, SelectedIndexChanged writes the same
        /// stored value back, and an equal string raises no further event.
        /// </summary>
        public void Init(ref Control ctrl, ref CIniReference @ref, ref string @params)
        {
            OnInitCtrl(ref ctrl, ref @params);
            m_ref = @ref;
            ReadReference();
        }

        public string GetValue()
        {
            return OnGet();
        }

        /// <summary>
        /// Finds the first row whose given column equals par exactly, or -1. With params
        /// "Yes=1;No=0", IndexOf("0", 1) returns 1. A column other than 0 or 1 falls outside the
        /// table.
        /// </summary>
        public int IndexOf(ref string par, ref int column)
        {
            int IndexOfRet = default(int);
            int i = 0;
            IndexOfRet = -1;

            // UBound of dimension 1 is the index of the last row.
            int loopTo = Information.UBound(m_table, 1);
            for (i = 0; i <= loopTo; i++)
            {
                if (Operators.CompareString(m_table[i, column], par, false) == 0)
                {
                    IndexOfRet = i;
                    break;
                }
            }

            return IndexOfRet;
        }

        private void ReadReference()
        {
            var value = m_ref.StringValue;
            OnSet(ref value);
        }

        private void WriteReference()
        {
            m_ref.StringValue = OnGet();
        }

        private void m_ctrl_SelectedIndexChanged(object eventSender, EventArgs eventArgs)
        {
            WriteReference();
        }

        private void m_ref_OnChanged(ref string value)
        {
            OnSet(ref value);
        }

        /// <summary>
        /// Fills the list from params ("text=value;...") through LoadTable: column 0 is shown,
        /// column 1 is stored.
        /// </summary>
        private void OnInitCtrl(ref Control ctrl, ref string @params)
        {
            // The cast throws if ctrl is not a ComboBox.
            m_ctrl = (ComboBox)ctrl;
            string sepVal = "=";
            string sepArg = ";";
            modIniControls.LoadTable(ref m_table, ref @params, ref sepVal, ref sepArg);
            m_ctrl.Items.Clear();
            for (int i = 0; i <= Information.UBound(m_table, 1); i++)
            {
                m_ctrl.Items.Add(m_table[i, 0]);
            }
        }

        /// <summary>
        /// Selects the row whose stored value is value; none when no row has it.
        /// </summary>
        private void OnSet(ref string value)
        {
            // When a row was selected and value is not in the table, the selection clears.
            // SelectedIndexChanged then writes "" to the reference, which marks it changed.
            int column = 1;
            m_ctrl.SelectedIndex = IndexOf(ref value, ref column);
        }
    }
}
