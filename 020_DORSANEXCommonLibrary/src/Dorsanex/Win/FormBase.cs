namespace Dorsanex.Win
{
    /// <summary>
    /// The maker's base window under its designer name.
    /// </summary>
    public class frmBase : ObriRo.FormBase
    {
    }

    /// <summary>
    /// The maker's base window.
    /// </summary>
    public class FormBase : ObriRo.FormBase
    {
    }
}
