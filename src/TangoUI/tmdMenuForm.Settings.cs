using System.Windows.Forms;

namespace TangoUI
{
    public partial class MenuForm
    {
        #region Constructor/destructor

        #endregion

        #region Methods

        #region Base class methods

        #endregion

        #region Event handlers

        #endregion

        #region Properties

        #endregion
        #endregion
    }
}
