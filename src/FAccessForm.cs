/*
 * Shows a form as an MDI child of the given parent, defaulting to this form; the parent must be an
 * MDI container.
 */
using System.Windows.Forms;

namespace Access
{
    public class FAccessForm : Form
    {
        public void AddChildWnd(Form childWindow)
        {
            AddChildWnd(childWindow, this);
        }

        public void AddChildWnd(Form childWindow, Form parentWindow)
        {
            childWindow.MdiParent = parentWindow;
            childWindow.Show();
        }
    }
}
