// Stand-in for the DevExpress WinForms controls, which are commercial and not served by any
// registry here. It holds only the types and members that the Access library calls, each built on
// System.Windows.Forms so that it does the work its callers expect.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType
    {
        None,
        Numeric
    }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// An editor's settings; ReadOnly and the fore color act on the editor's own text box.
    /// </summary>
    public class EditProperties
    {
        private readonly TextBox owner;

        public EditProperties(TextBox owner)
        {
            this.owner = owner;
            Appearance = new AppearanceObject(owner);
        }

        public bool ReadOnly
        {
            get { return owner.ReadOnly; }
            set { owner.ReadOnly = value; }
        }

        public AppearanceObject Appearance { get; private set; }
    }

    public class AppearanceObject
    {
        private readonly Control owner;

        public AppearanceObject(Control owner)
        {
            this.owner = owner;
        }

        public Color ForeColor
        {
            get { return owner.ForeColor; }
            set { owner.ForeColor = value; }
        }
    }

    public class TextEditProperties : EditProperties
    {
        public TextEditProperties(TextBox owner) : base(owner)
        {
            Mask = new MaskProperties();
        }

        public MaskProperties Mask { get; private set; }
    }

    public class ButtonEditProperties : TextEditProperties
    {
        public ButtonEditProperties(TextBox owner) : base(owner)
        {
            Buttons = new List<Button>();
        }

        public List<Button> Buttons { get; private set; }
    }

    public class LookUpEditProperties : ButtonEditProperties
    {
        public LookUpEditProperties(TextBox owner) : base(owner)
        {
        }

        public object DataSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// An editor is a text box that keeps its EditValue and shows it as text; text typed by the
    /// user becomes the EditValue.
    /// </summary>
    public class BaseEdit : TextBox
    {
        private object editValue;
        private bool showingValue;

        public BaseEdit()
        {
            Properties = new EditProperties(this);
        }

        public EditProperties Properties { get; protected set; }

        public object EditValue
        {
            get { return editValue; }
            set
            {
                editValue = value;
                showingValue = true;
                Text = GetDisplayText(value);
                showingValue = false;
            }
        }

        protected virtual string GetDisplayText(object value)
        {
            return Convert.ToString(value);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!showingValue)
                editValue = Text;
            base.OnTextChanged(e);
        }
    }

    public class TextEdit : BaseEdit
    {
        public TextEdit()
        {
            base.Properties = new TextEditProperties(this);
        }

        public new TextEditProperties Properties
        {
            get { return (TextEditProperties)base.Properties; }
            protected set { base.Properties = value; }
        }
    }

    public class ButtonEdit : TextEdit
    {
        public ButtonEdit()
        {
            Properties = new ButtonEditProperties(this);
            // The editor button is a WinForms Button docked in the text box, and Buttons holds
            // such buttons, unlike DevExpress, whose Buttons collection holds EditorButton objects
            // that the editor draws itself.
            Button button = new Button();
            button.Text = "...";
            button.Width = 20;
            button.Dock = DockStyle.Right;
            Properties.Buttons.Add(button);
            Controls.Add(button);
        }

        public new ButtonEditProperties Properties
        {
            get { return (ButtonEditProperties)base.Properties; }
            protected set { base.Properties = value; }
        }
    }

    /// <summary>
    /// Shows the DisplayMember of the DataSource row whose ValueMember equals the EditValue.
    /// </summary>
    public class LookUpEdit : ButtonEdit
    {
        public LookUpEdit()
        {
            Properties = new LookUpEditProperties(this);
        }

        public new LookUpEditProperties Properties
        {
            get { return (LookUpEditProperties)base.Properties; }
            protected set { base.Properties = value; }
        }

        protected override string GetDisplayText(object value)
        {
            DataTable table = Properties.DataSource as DataTable;
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (Convert.ToString(row[Properties.ValueMember]) == Convert.ToString(value))
                        return Convert.ToString(row[Properties.DisplayMember]);
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// CheckEdit here is only a text box with no check box or checked state, unlike DevExpress,
    /// where it draws a check box and exposes whether it is checked.
    /// </summary>
    public class CheckEdit : BaseEdit
    {
    }

    /// <summary>
    /// RadioGroup here is a plain text box with no radio items, unlike DevExpress, where it shows a
    /// group of radio buttons built from its item list.
    /// </summary>
    public class RadioGroup : BaseEdit
    {
    }

    public class ComboBox : System.Windows.Forms.ComboBox
    {
    }

    public class GroupControl : GroupBox
    {
    }

    /// <summary>
    /// Items.Clear empties a list filled by hand; a bound list keeps showing its DataSource's rows.
    /// </summary>
    public class ListItems
    {
        private readonly ListBox owner;

        public ListItems(ListBox owner)
        {
            this.owner = owner;
        }

        public void Clear()
        {
            if (owner.DataSource == null)
            {
                owner.Items.Clear();
            }
        }
    }

    public class ListBoxControl : ListBox
    {
        public new ListItems Items
        {
            get { return new ListItems(this); }
        }
    }

    public class CheckedListBoxControl : CheckedListBox
    {
        public new ListItems Items
        {
            get { return new ListItems(this); }
        }
    }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public GridControl()
        {
            AllowUserToAddRows = false;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// Reads the rows of the grid it views; a row handle is the grid's row index.
    /// </summary>
    public class GridView
    {
        private readonly GridControl grid;

        public GridView(GridControl grid)
        {
            this.grid = grid;
        }

        public int FocusedRowHandle
        {
            // With no current row this stub gives -1, which DevExpress does not use to mean no
            // row, since there negative handles mark group rows.
            get { return grid.CurrentRow == null ? -1 : grid.CurrentRow.Index; }
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            return grid.Rows[rowHandle].Cells[fieldName].Value;
        }
    }
}

namespace DevExpress.XtraTab
{
    public class XtraTabControl : TabControl
    {
    }

    public class XtraTabPage : TabPage
    {
    }
}
