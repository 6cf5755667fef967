// Stand-in for the program's GSM modem worker: the modem is a device these machines lack, and the main window
// only declares a field of this type.
namespace DORSANEX.SendingSMS
{
    /// <summary>
    /// Sends the program's text messages through a GSM modem.
    /// </summary>
    public class GsmWorker
    {
    }
}
