using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Media;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Ixderen.WordTank
{
    /// <summary>
    /// Screen states the game moves between; only one is showing at a time.
    /// </summary>
    internal enum ScreenMode
    {
        Menu,
        Playing,
        RoundComplete,
        Help
    }
}
