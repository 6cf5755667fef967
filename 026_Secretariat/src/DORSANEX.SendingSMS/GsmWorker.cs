namespace DORSANEX.SendingSMS
{
    /// <summary>
    /// Sends the program's text messages through a GSM modem.
    /// </summary>
    public class GsmWorker
    {
    }
}
