// Stand-in for AsterNET (AsterNET.Manager.ManagerConnection, the Asterisk Manager Interface
// client). TotalSystem only declares a field of this type, so no member is here.
namespace AsterNET.Manager
{
    /// <summary>
    /// A connection to an Asterisk manager interface.
    /// </summary>
    public class ManagerConnection
    {
    }
}
