/*
 * Tests UIControl, which keeps a set of editors and moves values between them and data rows,
 * objects, grids and lists. Each test places controls on a shown form through Put. A control's
 * name, less a three-letter prefix, gives its bound column, and its tag holds semicolon-separated
 * key=value options such as Bind and MustInput. xUnit builds a fresh instance for each test, so
 * every test gets its own form and UIControl, and Dispose removes the form afterwards. The lookup
 * and list tests read the Color table, whose rows by Id are Red, Green and Blue.
 */
using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace Access.Tests
{
    /// <summary>
    /// Editors sit on a shown form, as in a program, so that Visible and the grid's focus hold.
    /// </summary>
    public class UIControlTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly UIControl ui = new UIControl();

        public UIControlTests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Sets the name and tag that UIControl reads to choose the column and the options, then
        /// puts the control on the shown form.
        /// </summary>
        private T Put<T>(T c, string name, string tag = null) where T : Control
        {
            c.Name = name;
            c.Tag = tag;
            form.Controls.Add(c);
            return c;
        }

        /// <summary>
        /// Builds a table whose columns all hold strings, so every bound value is text.
        /// </summary>
        private static DataTable Table(params string[] columns)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }

        [Fact]
        public void SetControlValueEmptyClearsHeldOrParentEditors()
        {
            GroupControl group = Put(new GroupControl(), "grpA");
            Panel panel = new Panel();
            TextEdit inGroup = new TextEdit();
            inGroup.EditValue = "a";
            panel.Controls.Add(inGroup);
            group.Controls.Add(panel);
            TextEdit outside = Put(new TextEdit(), "txtB");
            outside.EditValue = "b";

            // Given a container, it clears editors anywhere below it, even through the plain Panel
            // and whether or not they were added. Editors outside the container are untouched.
            ui.SetControlValueEmpty(group);
            Assert.Null(inGroup.EditValue);
            Assert.Equal("b", outside.EditValue);

            ui.Add(outside);
            // With no argument it clears the added editors, leaving EditValue null and Text empty.
            ui.SetControlValueEmpty();
            Assert.Null(outside.EditValue);
            Assert.Equal("", outside.Text);
        }

        [Fact]
        public void BindGridShowsRowsAndGivesTheFocusedKey()
        {
            GridControl grid = Put(new GridControl(), "grdItems");
            GridView view = new GridView(grid);
            DataSet dst = new DataSet();
            DataTable table = dst.Tables.Add();
            table.Columns.Add("Id");
            table.Rows.Add("7");
            table.Rows.Add("8");
            ui.BindGrid(grid, dst);
            Assert.Equal(2, grid.Rows.Count);
            // The first row holds focus after binding, so its Id comes back. An unknown column
            // gives an empty string.
            Assert.Equal("7", ui.GetGridSeleteRowKey(view, "Id"));
            Assert.Equal("", ui.GetGridSeleteRowKey(view, "Missing"));

            table.Rows.Clear();
            // Binding a table with no rows leaves the grid without a data source, and the key
            // falls back to empty.
            ui.BindGrid(grid, dst);
            Assert.Null(grid.DataSource);
            Assert.Equal("", ui.GetGridSeleteRowKey(view, "Id"));
        }

        [Fact]
        public void BindLueMapsValuesWithOrWithoutABlankRow()
        {
            LookUpEdit lue = Put(new LookUpEdit(), "lueColor");
            ui.BindLue(lue, "SELECT Id, Name FROM Color ORDER BY Id", "Name", "Id");
            DataTable table = (DataTable)lue.Properties.DataSource;
            Assert.Equal(4, table.Rows.Count);
            // The default adds a blank first row with a DBNull Id ahead of the three colours.
            Assert.Equal(DBNull.Value, table.Rows[0]["Id"]);
            lue.EditValue = "2";
            // The string "2" still finds the row whose Id is 2 and shows its Name.
            Assert.Equal("Green", lue.Text);

            ui.BindLue(lue, "SELECT Id, Name FROM Color ORDER BY Id", "Name", "Id", false);
            Assert.Equal(3, ((DataTable)lue.Properties.DataSource).Rows.Count);
        }

        [Fact]
        public void ListsAreBoundAgainWithANewQuery()
        {
            ListBoxControl lsb = Put(new ListBoxControl(), "lsbColor");
            CheckedListBoxControl clb = Put(new CheckedListBoxControl(), "clbColor");
            ui.BindListBox(lsb, "SELECT Id, Name FROM Color", "Name", "Id");
            ui.BindCheckedListBoxControl(clb, "SELECT Id, Name FROM Color", "Name", "Id");
            Assert.Equal(3, ((ListBox)lsb).Items.Count);
            Assert.Equal(3, ((ListBox)clb).Items.Count);

            // Binding again replaces the items rather than appending. The Id = 0 query returns no
            // rows.
            ui.BindListBox(lsb, "SELECT Id, Name FROM Color WHERE Id = 0", "Name", "Id");
            ui.BindCheckedListBoxControl(clb, "SELECT Id, Name FROM Color WHERE Id = 1", "Name", "Id");
            Assert.Empty(((ListBox)lsb).Items);
            Assert.Equal("Red", clb.GetItemText(((ListBox)clb).Items[0]));
        }

        [Fact]
        public void BindCommandFillsItemsFromTheFirstColumn()
        {
            DevExpress.XtraEditors.ComboBox cmb = Put(new DevExpress.XtraEditors.ComboBox(), "cmbColor");
            ui.BindCommand(cmb, "SELECT Name FROM Color ORDER BY Id");
            // Only the first column is used. By default an empty entry leads the list, and false
            // leaves it out.
            Assert.Equal(new object[] { "", "Red", "Green", "Blue" }, Items(cmb));
            ui.BindCommand(cmb, "SELECT Name FROM Color ORDER BY Id", false);
            Assert.Equal(new object[] { "Red", "Green", "Blue" }, Items(cmb));
        }

        /// <summary>
        /// Takes the WinForms ComboBox type so the editor can be passed in, then copies its items
        /// into an array for comparison.
        /// </summary>
        private static object[] Items(System.Windows.Forms.ComboBox cmb)
        {
            object[] items = new object[cmb.Items.Count];
            cmb.Items.CopyTo(items, 0);
            return items;
        }

        [Fact]
        public void AddFollowsTheBindFlagSkipsLabelsAndWalksContainers()
        {
            DataTable table = Table("Skip", "Inner", "Label");
            DataRow row = table.Rows.Add("s", "i", "l");
            TextEdit skip = Put(new TextEdit(), "txtSkip", "Bind=false");
            GroupControl group = Put(new GroupControl(), "grpBox");
            TextEdit inner = new TextEdit();
            inner.Name = "txtInner";
            group.Controls.Add(inner);
            Put(new Label(), "lblLabel");

            // The Bind=false tag makes Add ignore skip, so its column stays unbound.
            ui.Add(skip);
            // Adding the form walks into the group to reach inner and passes over the label. Only
            // inner is collected, so one entry results.
            ui.Add(form);
            ui.BindRecordToControl(row);
            Assert.Null(skip.EditValue);
            Assert.Equal("i", inner.EditValue);
            Assert.Single(ui);

            // Passing true overrides the tag, so skip now binds to column Skip.
            ui.Add(skip, true);
            ui.BindRecordToControl(row);
            Assert.Equal("s", skip.EditValue);

            UIControl merged = new UIControl();
            TextEdit other = Put(new TextEdit(), "txtSkip");
            merged.Add(other, other);
            ui.Add(merged);
            // The merge brings in other once, although it was added twice, giving inner, skip and
            // other.
            Assert.Equal(3, ui.Count);
            ui.BindRecordToControl(row);
            // other shares the txtSkip name, so it takes the same column.
            Assert.Equal("s", other.EditValue);
        }

        [Fact]
        public void RecordBindingForADataRow()
        {
            DataTable table = Table("Name", "Qty", "Note", "Code");
            DataRow row = table.Rows.Add("Pen", "2", "old", "c");
            TextEdit name = Put(new TextEdit(), "txtName");
            TextEdit qty = Put(new TextEdit(), "txtQty");
            qty.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            TextEdit note = Put(new TextEdit(), "txtNote");
            note.Properties.ReadOnly = true;
            LookUpEdit code = Put(new LookUpEdit(), "lueCode");
            ui.Add(name, qty, note, code);

            ui.BindRecordToControl(row);
            Assert.Equal("Pen", name.Text);
            Assert.Equal("c", code.EditValue);

            name.EditValue = " Ink\0 ";
            qty.Text = "-5";
            note.EditValue = "new";
            code.EditValue = "  ";
            // With these flags the read-only Note keeps its old value. The name is trimmed and its
            // null character dropped. The masked Qty keeps its text -5, and a blank lookup becomes
            // DBNull.
            ui.BindControlToRecord(row, false, true, true);
            Assert.Equal(new object[] { "Ink", "-5", "old", DBNull.Value }, row.ItemArray);
            // With the default flags the read-only editor's value is written too.
            ui.BindControlToRecord(row);
            Assert.Equal("new", row["Note"]);
        }

        public class Record
        {
            public int Count { get; set; }
            public decimal Price { get; set; }
            public DateTime Made { get; set; }
            public bool Active { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void RecordBindingForAnObject()
        {
            Record record = new Record { Count = 1, Price = 2.5m, Made = new DateTime(2024, 1, 2), Active = true, Name = null };
            TextEdit count = Put(new TextEdit(), "txtCount");
            TextEdit price = Put(new TextEdit(), "txtPrice");
            // dtp is a three-letter prefix too, so this editor binds to Made.
            TextEdit made = Put(new TextEdit(), "dtpMade");
            CheckEdit active = Put(new CheckEdit(), "chkActive");
            TextEdit name = Put(new TextEdit(), "txtName");
            ui.Add(form);

            ui.BindRecordToControl(record);
            // Properties are matched by name and their values arrive as text; a null Name shows as
            // an empty string.
            Assert.Equal("2.5", price.EditValue);
            Assert.Equal("True", active.EditValue);
            Assert.Equal("", name.EditValue);

            count.Text = "12";
            price.EditValue = 7.25m;
            made.Text = new DateTime(2025, 3, 4).ToString();
            active.Text = "False";
            name.Text = "  Ink ";
            // Text goes back through each property's type: int, decimal, DateTime and bool are
            // parsed, and the string is trimmed. The date is written and parsed in the same
            // culture, so it round-trips.
            ui.BindControlToRecord(record);
            Assert.Equal(12, record.Count);
            Assert.Equal(7.25m, record.Price);
            Assert.Equal(new DateTime(2025, 3, 4), record.Made);
            Assert.False(record.Active);
            Assert.Equal("Ink", record.Name);
        }

        [Fact]
        public void CompareFormMarksChangedEditorsRed()
        {
            DataTable table = Table("Name");
            DataRow row = table.Rows.Add("Pen");
            TextEdit name = Put(new TextEdit(), "txtName");
            ui.Add(name);
            name.EditValue = "Ink";
            // The comparison happens before loading: the editor held Ink against the row's Pen, so
            // it turns red and then takes Pen.
            ui.BindControlAndRecord(row, true);
            Assert.Equal(Color.Red, name.Properties.Appearance.ForeColor);
            Assert.Equal("Pen", name.EditValue);
            ui.BindControlAndRecord(row, true);
            // Now the values are equal, so the colour returns to black. A null editor against Pen
            // counts as a change.
            Assert.Equal(Color.Black, name.Properties.Appearance.ForeColor);
            name.EditValue = null;
            ui.BindControlAndRecord(row, true);
            Assert.Equal(Color.Red, name.Properties.Appearance.ForeColor);
        }

        [Fact]
        public void EditorStateHelpers()
        {
            TextEdit text = Put(new TextEdit(), "txtText");
            ButtonEdit button = Put(new ButtonEdit(), "btnPick");
            CheckEdit check = Put(new CheckEdit(), "chkOn");
            UIControl.SetDevEditorReadOnlyTrue(text);
            UIControl.SetDevEditorReadOnly(button, true);
            // A CheckEdit becomes read-only without taking the read-only back colour.
            UIControl.SetDevEditorReadOnly(check, true);
            Assert.True(text.Properties.ReadOnly);
            Assert.False(text.TabStop);
            Assert.Equal(UIControl.ReadOnlyBackColor, text.BackColor);
            Assert.False(button.Properties.Buttons[0].Enabled);
            Assert.NotEqual(UIControl.ReadOnlyBackColor, check.BackColor);
            // Turning read-only off re-enables the buttons and sets a white background.
            UIControl.SetDevEditorReadOnly(button, false);
            Assert.True(button.Properties.Buttons[0].Enabled);
            Assert.Equal(Color.White, button.BackColor);

            ui.Add(text, check);
            ui.SetControlEnabled(false);
            Assert.False(text.Enabled);
            Assert.False(check.Enabled);

            text.EditValue = " ";
            // A value of only whitespace saves as DBNull; a null value loads as an empty string.
            Assert.Equal(DBNull.Value, UIControl.SaveDevEditorValue(text));
            text.EditValue = "x";
            Assert.Equal("x", UIControl.SaveDevEditorValue(text));
            Assert.Equal("", UIControl.SetDevEditorValue(null));
        }

        [Fact]
        public void CheckMustInputWarnsAboutTheFirstEmptyRequiredEditor()
        {
            TextEdit optional = Put(new TextEdit(), "txtOptional", "MustInput=false");
            TextEdit named = Put(new TextEdit(), "txtCode", "MustInput=true;NameCn=编号");
            TextEdit unnamed = Put(new TextEdit(), "txtTitle", "mustinput=TRUE");
            ui.Add(optional, named, unnamed);
            // The first empty required editor, in the order added, is returned. The tag's NameCn
            // gives its label in the warning.
            Assert.Same(named, CheckMustInputAndCloseTheBox());
            Assert.Equal("编号必须输入!", lastWarning);

            named.Text = "1";
            Assert.Same(unnamed, CheckMustInputAndCloseTheBox());
            // Tag keys and the value true match without regard to case. Without NameCn, the name
            // less its prefix labels the warning.
            Assert.Equal("Title必须输入!", lastWarning);

            unnamed.Text = "t";
            // Reset so that an earlier warning cannot satisfy the null check below.
            lastWarning = null;
            Assert.Null(CheckMustInputAndCloseTheBox());
            Assert.Null(lastWarning);
            // A key with an empty value gives an empty string, and malformed pieces such as =b and
            // c do not stop the search.
            Assert.Equal("", UIControl.SearchKeyValue("a=;=b;c", "a"));
        }

        private string lastWarning;

        // Closes the warning box once it opens, keeping its message.
        private Control CheckMustInputAndCloseTheBox()
        {
            // The warning box is modal, so CheckMustInput blocks until the box closes. A WinForms
            // Timer still ticks inside the modal loop on this thread, which lets the handler close
            // the box.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // OpenForms is copied first because closing a form removes it from that collection
                // during the loop.
                foreach (Form open in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (open == form)
                        continue;
                    // The box's text is read from its private string fields, keeping the one that
                    // ends with the warning suffix.
                    foreach (FieldInfo field in open.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                    {
                        if (field.GetValue(open) is string text && text.EndsWith("必须输入!"))
                            lastWarning = text;
                    }
                    open.Close();
                }
            };
            timer.Start();
            try
            {
                return ui.CheckMustInput();
            }
            finally
            {
                // Disposing stops the timer, so it cannot close forms after this call returns.
                timer.Dispose();
            }
        }
    }
}
