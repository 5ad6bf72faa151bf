using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace Ixveren.iUILibrary.WindowsForms
{
    /// <summary>The base form of the library's dialogs.</summary>
    public class iForm : Form
    {
    }

    public class iPanel : Panel, ISupportInitialize
    {
        public PaletteBackStyle PanelBackStyle { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class iButton : Button
    {
        private ToolTip toolTip;

        /// <summary>The button's text and image.</summary>
        public ButtonBase Values => this;

        public string ToolTipText
        {
            get { return toolTip?.GetToolTip(this) ?? string.Empty; }
            set
            {
                if (toolTip == null && string.IsNullOrEmpty(value))
                    return;
                (toolTip ?? (toolTip = new ToolTip())).SetToolTip(this, value);
            }
        }
    }

    /// <summary>A label that sizes itself to its text.</summary>
    public class iLabel : Label
    {
        public iLabel()
        {
            AutoSize = true;
            StateCommon = new iLabelState(this);
        }

        /// <summary>The label's text.</summary>
        public Label Values => this;

        public iLabelState StateCommon { get; }
    }

    public sealed class iLabelState
    {
        internal iLabelState(Label label)
        {
            ShortText = new iShortText(label);
        }

        public iShortText ShortText { get; }
    }

    /// <summary>Alignment, colour and font of a label's text.</summary>
    public sealed class iShortText
    {
        private readonly Label label;
        private PaletteRelativeAlign textH = PaletteRelativeAlign.Inherit;

        internal iShortText(Label label)
        {
            this.label = label;
        }

        public PaletteRelativeAlign TextH
        {
            get { return textH; }
            set
            {
                textH = value;
                label.TextAlign = value == PaletteRelativeAlign.Center ? ContentAlignment.MiddleCenter
                    : value == PaletteRelativeAlign.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
        }

        public Color Color1
        {
            get { return label.ForeColor; }
            set { label.ForeColor = value; }
        }

        public Font Font
        {
            get { return label.Font; }
            set { label.Font = value; }
        }
    }

    public class iCheckBox : CheckBox
    {
        public LabelStyle LabelStyle { get; set; }

        /// <summary>The check box's text.</summary>
        public ButtonBase Values => this;
    }

    public class iCheckButton : KryptonCheckButton
    {
    }

    /// <summary>
    /// Makes its check buttons act as one choice: checking a button unchecks the one checked
    /// before, and every change of the checked button raises CheckedButtonChanged.
    /// </summary>
    public class iCheckSet : Component, ISupportInitialize
    {
        private KryptonCheckButton checkedButton;

        public iCheckSet()
        {
            CheckButtons = new CheckButtonCollection(this);
        }

        public event EventHandler CheckedButtonChanged;

        public Collection<KryptonCheckButton> CheckButtons { get; }

        /// <summary>The checked button, or null when none is.</summary>
        public KryptonCheckButton CheckedButton
        {
            get { return checkedButton; }
            set
            {
                if (value == checkedButton)
                    return;
                KryptonCheckButton previous = checkedButton;
                checkedButton = value;
                if (previous != null)
                    previous.Checked = false;
                if (value != null)
                    value.Checked = true;
                CheckedButtonChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The position of the checked button in CheckButtons; -1 checks none.</summary>
        public int CheckedIndex
        {
            get { return checkedButton == null ? -1 : CheckButtons.IndexOf(checkedButton); }
            set { CheckedButton = value < 0 ? null : CheckButtons[value]; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        private void Button_CheckedChanged(object sender, EventArgs e)
        {
            KryptonCheckButton button = (KryptonCheckButton)sender;
            if (button.Checked)
                CheckedButton = button;
            else if (button == checkedButton)
                CheckedButton = null;
        }

        private sealed class CheckButtonCollection : Collection<KryptonCheckButton>
        {
            private readonly iCheckSet owner;

            internal CheckButtonCollection(iCheckSet owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, KryptonCheckButton item)
            {
                base.InsertItem(index, item);
                item.CheckedChanged += owner.Button_CheckedChanged;
            }
        }
    }

    public class iTextBox : TextBox
    {
    }

    public class iNumericUpDown : NumericUpDown
    {
    }

    /// <summary>
    /// A combo box; LimitToList allows only the entries of the list, AutoComplete completes the
    /// typed text from them.
    /// </summary>
    public class iComboBox : ComboBox, ISupportInitialize
    {
        private bool autoComplete;
        private bool limitToList;

        public bool AutoComplete
        {
            get { return autoComplete; }
            set
            {
                autoComplete = value;
                AutoCompleteMode = value ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.None;
                AutoCompleteSource = value ? AutoCompleteSource.ListItems : AutoCompleteSource.None;
            }
        }

        public bool LimitToList
        {
            get { return limitToList; }
            set
            {
                limitToList = value;
                DropDownStyle = value ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
