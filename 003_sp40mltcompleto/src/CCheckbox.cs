/*
 * Keeps a WinForms CheckBox and a CIniReference in step in both directions. Init takes the
 * reference's string, turns it into a CheckState and sets it on the control. CheckStateChanged
 * maps the new state to one of three strings and stores it in the reference. The reference's
 * OnChanged event pushes outside edits back into the control. The strings default to "0", "1" and
 * "2" and can be replaced through the setters before Init.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
	internal class CCheckbox
	{
		public string StringFalse
		{
			set
			{
				sFalse = value;
			}
		}
		
		public string StringTrue
		{
			set
			{
				sTrue = value;
			}
		}
		
		public string StringMix
		{
			set
			{
				sMix = value;
			}
		}
		
		
		/// <summary>
		/// Both handlers are wired before CheckState is set, so setting it can raise
		/// CheckStateChanged and write a string straight back. For example, stored text "abc"
		/// parses to Checked, so the reference becomes "1" and is marked changed.
		/// </summary>
		public void Init(ref Control ctrl, ref CIniReference @ref)
		{
			m_ctrl = (CheckBox) ctrl;
			m_ref = @ref;
			string value = m_ref.StringValue;
			m_ctrl.CheckState = StringToState(ref value);
		}
		
		/// <summary>
		/// A state outside the three cases returns null.
		/// </summary>
		private string StateToString(ref CheckState value)
		{
			string result = default(string);
			switch(value)
			{
				case CheckState.Unchecked: 
					result = sFalse; 
					break;
				case CheckState.Checked: 
					result = sTrue; 
					break;
				case CheckState.Indeterminate: 
					result = sMix; 
					break;
			}
			return result;
		}
		
		/// <summary>
		/// Reads value as an integer, not as one of the configured strings. 0 gives Unchecked, 2
		/// gives Indeterminate, and any other number or text that cannot be parsed gives Checked.
		/// For example, both "1" and "7" give Checked.
		/// </summary>
		private CheckState StringToState(ref string value)
		{
			CheckState result = CheckState.Checked;
			
			try
			{
				switch(Conversions.ToInteger(value))
				{
					case 0: 
						result = CheckState.Unchecked; 
						break;
					case 2: 
						result = CheckState.Indeterminate; 
						break;
				}
			} 
			catch
			{
				// Clears the VB error object so a failed conversion leaves no pending error
				// behind.
				Information.Err().Clear();
			}
			
			return result;
		}

        private CIniReference _m_ref;
        /// <summary>
        /// Moves the OnChanged subscription from the old reference to the new one, so only the
        /// current reference drives the control.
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
        private CheckBox _m_ctrl;
        /// <summary>
        /// Moves the CheckStateChanged subscription, so only the current checkbox feeds the
        /// reference.
        /// </summary>
        private CheckBox m_ctrl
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
                    _m_ctrl.CheckStateChanged -= m_ctrl_CheckStateChanged;
                }
                _m_ctrl = value;
                if (_m_ctrl != null)
                {
                    _m_ctrl.CheckStateChanged += m_ctrl_CheckStateChanged;
                }
            }
        }
		private string sFalse;

        private string sTrue;

        private string sMix;

        /// <summary>
        /// The reference raises OnChanged only when the mapped string differs from its current
        /// value, which keeps the round trip back to the control from repeating.
        /// </summary>
        private void m_ctrl_CheckStateChanged(object eventSender, EventArgs eventArgs)
        {
            var state = m_ctrl.CheckState;
            var value = StateToString(ref state);
            m_ctrl.CheckState = state;
            m_ref.StringValue = value;
        }

        /// <summary>
        /// Changes made elsewhere to the reference are parsed again through StringToState.
        /// </summary>
        private void m_ref_OnChanged(ref string value)
        {
            m_ctrl.CheckState = StringToState(ref value);
        }
        
        public CCheckbox()
        {
            Class_Initialize();
        }
        
        /// <summary>
        /// These defaults match the numeric codes that StringToState understands.
        /// </summary>
        private void Class_Initialize()
        {
            sFalse = "0";
            sTrue = "1";
            sMix = "2";
        }
	}
}
