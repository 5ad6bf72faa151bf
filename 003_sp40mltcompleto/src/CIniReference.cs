/*
 * Holds one INI setting as an edit buffer over its saved value. Init loads the value through
 * modIni, and StringValue edits the copy held in memory. The code tracks whether that copy differs
 * from what was last loaded or saved. Apply writes it back only when it has changed, and Undo
 * returns to the saved value. Every change made through StringValue is announced on OnChanged,
 * which is how bound controls stay in step.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
	internal class CIniReference
	{
		private OnChangedEventHandler OnChangedEvent;
		private string m_section;
		private string m_key;
		private string m_default;
		private string m_iniFile;
		private string m_value;
		private string m_real_value;
		private bool m_changed;

		public string StringValue
		{
			get
			{
				return m_value;
			}
			set
			{
				// Assigning the same string does nothing and raises no event.
				if (Operators.CompareString(value, m_value, false) != 0)
				{
					m_value = value;
					// Compares against the saved value, so editing back to it clears the changed
					// flag.
					m_changed = Operators.CompareString(m_value, m_real_value, false) != 0;
					if (!(OnChangedEvent == null))
					{
						OnChangedEvent(ref value);
					}
				}
			}
		}
		
		public int IntValue
		{
			get
			{
				// Text that is not numeric, or a value outside the 16-bit range, throws here even
				// though the property is an int.
				return Conversions.ToShort(StringValue);
			}
			set
			{
				StringValue = Conversions.ToString(value);
			}
		}
		
		public bool BoolValue
		{
			get
			{
				return IntValue != 0;
			}
			set
			{
				// true is stored as "1" and false as "0".
				IntValue = Conversions.ToInteger(Interaction.IIf(value, 1, 0));
			}
		}
		
		public bool IsChanged
		{
			get
			{
				return m_changed;
			}
		}
		
		public void Init(ref string section, ref string key, ref string @default, ref string iniFile)
		{
			m_section = section;
			m_key = key;
			m_default = @default;
			m_iniFile = iniFile;
			m_real_value = modIni.GetStringParam(ref m_section, ref m_key, ref m_default, ref m_iniFile);
			m_value = m_real_value;
			m_changed = false;
		}
		
		public void Apply()
		{
			if (m_changed)
			{
				// Writes the value to the file and takes it as the new saved value.
				modIni.WriteStringParam(ref m_section, ref m_key, ref m_value, ref m_iniFile);
				m_changed = false;
				m_real_value = m_value;
			}
		}
		
		/// <summary>
		/// Undo and RestoreDefault change m_value without raising OnChanged, so bound controls keep
		/// their old contents.
		/// </summary>
		public void Undo()
		{
			m_changed = false;
			m_value = m_real_value;
		}
		
		public bool RestoreDefault()
		{
			bool RestoreDefaultRet = default(bool);
			// Returns true only when the value was not already the default, and marks it changed
			// so Apply will write it.
			RestoreDefaultRet = Operators.CompareString(m_value, m_default, false) != 0;
			if (RestoreDefaultRet)
			{
				m_value = m_default;
				m_changed = true;
			}
			return RestoreDefaultRet;
		}
		
		public delegate void OnChangedEventHandler(ref string value);
		public event OnChangedEventHandler OnChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				OnChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				OnChangedEvent -= value;
			}
		}
	}
}
