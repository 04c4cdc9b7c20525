using System.Windows.Forms;

namespace TangoUI
{
    public partial class MenuForm
    {
    }
}
