/*
 * Starts a WinForms program whose main window is an MDI container that, as it loads, opens an item
 * window as its child. The item window builds a grid and editors in code and loads every Item row
 * into a DataSet through the shared DataAccess instance. It hands both to a UIControl. When the
 * grid's selection changes, the focused row's Id is looked up in that DataSet, and the matching
 * row is copied into the editors.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Access;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace Example
{
    /// <summary>
    /// The main window: an MDI form that opens the item list as its child.
    /// </summary>
    public class MainForm : FAccessForm
    {
        public MainForm()
        {
            IsMdiContainer = true;
            Size = new Size(640, 420);
            Text = LanguageConfig.GetInstance().getMessage("MainTitle");
            // AddChildWnd with one argument makes this form the child's MdiParent and shows the
            // child, so the item list opens inside the main window.
            Load += delegate { AddChildWnd(new ItemForm()); };
        }
    }

    /// <summary>
    /// Lists the items in a grid and shows the focused one in editors bound by UIControl; each
    /// editor's name less its 3-letter prefix is the column it shows.
    /// </summary>
    public class ItemForm : Form
    {
        private readonly UIControl editors = new UIControl();
        private readonly GridControl grdItem = new GridControl();
        private readonly GridView view;
        private readonly DataSet items = new DataSet();

        public ItemForm()
        {
            Text = LanguageConfig.GetInstance().getMessage("ItemTitle");
            Size = new Size(560, 300);
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Bottom;
            panel.Height = 40;
            LookUpEdit lueColorId = new LookUpEdit();
            panel.Controls.Add(new TextEdit { Name = "txtName" });
            panel.Controls.Add(new TextEdit { Name = "txtPrice" });
            panel.Controls.Add(lueColorId);
            // By the prefix rule this editor shows column ColorId, through the Id and Name pairs
            // that BindLue supplies below.
            lueColorId.Name = "lueColorId";
            grdItem.Dock = DockStyle.Fill;
            Controls.Add(grdItem);
            Controls.Add(panel);
            editors.Add(panel);
            // By default BindLue puts a blank row before the query's rows, so an item without a
            // colour can show an empty choice.
            editors.BindLue(lueColorId, "SELECT Id, Name FROM Color", "Name", "Id");

            DataAccess.GetInstance().ExecuteSQL("SELECT Id, Name, Price, ColorId FROM Item", ref items);
            editors.BindGrid(grdItem, items);
            view = new GridView(grdItem);
            grdItem.SelectionChanged += delegate { ShowFocusedItem(); };
        }

        private void ShowFocusedItem()
        {
            // The key comes back as text, empty when nothing is focused, so each Id is compared by
            // its string form. An empty key matches no row, and the editors keep their values.
            string key = editors.GetGridSeleteRowKey(view, "Id");
            foreach (DataRow row in items.Tables[0].Rows)
            {
                if (row["Id"].ToString() == key)
                    editors.BindRecordToControl(row);
            }
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
