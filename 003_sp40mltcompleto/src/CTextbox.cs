/*
 * Binds a TextBox to a CIniReference in both directions and filters typed characters. Init stores
 * the filter and wires up the control and the reference, then copies the stored value into Text.
 * TextChanged writes each edit to the reference, and the reference's OnChanged writes outside
 * changes back into Text. KeyPress lets a character through when any enabled filter class accepts
 * it or it is a control character, and cancels it otherwise.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace sp40_mlt_completo
{
	internal class CTextbox
	{
		/// <summary>
		/// If filter is omitted, all four character classes are allowed. Setting Text here may
		/// raise TextChanged, which writes back the same string, and the reference ignores an equal
		/// value.
		/// </summary>
		public void Init(ref Control ctrl, ref CIniReference @ref, [Optional()][DefaultParameterValue(FilterEnum.E_NUMBER | FilterEnum.E_ALPHA | FilterEnum.E_FILECHARS | FilterEnum.E_SEPATH)] ref FilterEnum filter)
		{
			m_filter = filter;
			m_ctrl = (TextBox) ctrl;
			m_ref = @ref;
			m_ctrl.Text = m_ref.StringValue;
		}


        private void m_ctrl_KeyPress(object eventSender, KeyPressEventArgs eventArgs)
        {
            var keyAscii = checked((short)Strings.Asc(eventArgs.KeyChar));
            // The empty branches accept the key unchanged; each flag is tested with a bitwise AND
            // before its class check runs.
            if ((m_filter & FilterEnum.E_NUMBER) > 0 && modTools.IsDigit(ref keyAscii))
            {
            }
            else if ((m_filter & FilterEnum.E_ALPHA) > 0 && modTools.IsAlpha(ref keyAscii))
            {
            }
            else if ((m_filter & FilterEnum.E_FILECHARS) > 0 && modTools.IsFileChar(ref keyAscii))
            {
            }
            else if ((m_filter & FilterEnum.E_SEPATH) > 0 && modTools.IsSeparatorPath(ref keyAscii))
            {
            }
            else
            {
                // Control characters are kept whatever the filter; any other rejected character
                // becomes 0.
                if (!modTools.IsControlChar(ref keyAscii))
                    keyAscii = 0;
            }
            eventArgs.KeyChar = Strings.Chr(keyAscii);
            // Marking the key handled stops the TextBox from inserting the zero character.
            if (keyAscii == 0)
                eventArgs.Handled = true;
        }
		
		private void m_ctrl_TextChanged(object eventSender, EventArgs eventArgs)
		{
			m_ref.StringValue = m_ctrl.Text;
		}
		
		private void m_ref_OnChanged(ref string value)
		{
			// Setting Text raises TextChanged, which writes the same string back, so no further
			// event follows.
			m_ctrl.Text = value;
		}
		
		/// <summary>
		/// The values are bit flags meant to be combined with OR; FILTER_ALL is 15.
		/// </summary>
		public enum FilterEnum
		{
			E_NUMBER = 1,
			E_ALPHA = 2,
			E_FILECHARS = 4,
			E_SEPATH = 8,
			FILTER_ALL = E_NUMBER | E_ALPHA | E_FILECHARS | E_SEPATH
		}
		
		private TextBox _m_ctrl;
		/// <summary>
		/// Moves the KeyPress and TextChanged subscriptions to the new TextBox.
		/// </summary>
		private TextBox m_ctrl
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
					_m_ctrl.KeyPress -= m_ctrl_KeyPress;
					_m_ctrl.TextChanged -= m_ctrl_TextChanged;
				}
				_m_ctrl = value;
				if (_m_ctrl != null)
				{
					_m_ctrl.KeyPress += m_ctrl_KeyPress;
					_m_ctrl.TextChanged += m_ctrl_TextChanged;
				}
			}
		}
		private CIniReference _m_ref;
		/// <summary>
		/// Moves the OnChanged subscription to the new reference.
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
		private FilterEnum m_filter;
	}
}
