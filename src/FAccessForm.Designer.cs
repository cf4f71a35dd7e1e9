using System.Windows.Forms;

namespace Access
{
}
