using System.Windows.Forms;
using RTorneLor.helper;

namespace RTorneLor
{
    /// <summary>
    /// Main window of the program: opening it opens the web service host.
    /// </summary>
    class RServer : Form
    {
        public RServer()
        {
            Security.getHost();
        }
    }
}
