using System;
using System.Windows.Forms;

namespace GalviDex.Base.UI.Components
{
    /// <summary>
    /// Reports an error that ended an operation: on the error output, then to the user.
    /// </summary>
    public class WTAppExceptionHandler
    {
        private readonly string _caption;

        public WTAppExceptionHandler(string caption)
        {
            _caption = caption;
        }

        public void ProcessException(Exception ex)
        {
            Console.Error.WriteLine(_caption + " " + ex);
            MessageBox.Show(ex.Message, _caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
