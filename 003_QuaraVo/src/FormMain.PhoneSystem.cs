/*
 * Holds the main form's phone-system state as static fields, so every FormMain instance shares it:
 * a GSM worker reference, the Asterisk manager host, port, login and extra originate extension,
 * and per-call values such as unique ids, connection, external and answer flags, caller id and
 * start time.
 */
using System;
using Telerik.WinControls;

using System.Windows.Forms;

using Telerik.WinControls.UI;

using AsterNET.Manager;
using QuaraVo;


using DORSANEX.CommonLibrary;
using DORSANEX.MunitionWin;

using Janus.Windows.UI.Dock;
using System.Windows.Forms.DataVisualization.Charting;
using SecretariatWin;
using Dorsanex.Data;
using ArgessAccWin;

namespace QuaraVo
{
    public partial class FormMain : frmBase
    {
        #region Member
        private static DORSANEX.SendingSMS.GsmWorker GsmWork = null;

        /// <summary>
        /// 5038 is the default TCP port of the Asterisk Manager Interface that AsterNET.Manager
        /// connects to.
        /// </summary>
        private  static int ASTERISK_PORT = 5038;
        private static string ASTERISK_HOST = "192.168.50.109";
        private static string ASTERISK_LOGINNAME = "admin";
        private static string ASTERISK_LOGINPWD = "YOUR_ASTERISK_PASSWORD";
        private  static string ORIGINATE_EXTRA_EXTEN="";
        private static long Old_UniqueId = 0;
        private static long UniqueId = 0;
        private static bool Connected = false;
        private static bool External = false;
        private static string CallerID = "";
        private static DateTime StartDate = DateTime.MinValue;
        private static bool IsAnswer = false;
        #endregion Member
    }
}
