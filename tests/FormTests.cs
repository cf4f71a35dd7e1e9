/*
 * Checks the language lookup and FAccessForm's MDI child helper, using real forms that are shown.
 */
using System.Windows.Forms;
using Xunit;

namespace Access.Tests
{
    public class FormTests
    {
        [Fact]
        public void LanguageFileGivesTheEntryValue()
        {
            // run.sh starts the tests in the build folder, which holds Config/Language_CN.xml.
            LanguageConfig language = LanguageConfig.GetInstance();
            Assert.Equal("物品管理", language.getMessage("MainTitle"));
            // An unknown key gives an empty string rather than throwing.
            Assert.Equal("", language.getMessage("NoSuchKey"));
        }

        [Fact]
        public void AddChildWndShowsTheChildInsideTheMdiForm()
        {
            using (FAccessForm main = new FAccessForm())
            using (FAccessForm other = new FAccessForm())
            {
                main.IsMdiContainer = true;
                other.IsMdiContainer = true;
                // main is shown first so that the child reports Visible once it is added.
                main.Show();
                Form child = new Form();
                main.AddChildWnd(child);
                Assert.Same(main, child.MdiParent);
                Assert.True(child.Visible);

                Form second = new Form();
                // The second argument picks the parent. other is also an MDI container because
                // WinForms accepts only those as MdiParent. main's MdiChildren keeps just the
                // first child.
                main.AddChildWnd(second, other);
                Assert.Same(other, second.MdiParent);
                Assert.Equal(new[] { child }, main.MdiChildren);
            }
        }
    }
}
