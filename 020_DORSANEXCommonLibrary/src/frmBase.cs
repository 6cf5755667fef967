/// <summary>
/// The maker's base window under its designer name.
/// </summary>
public class frmBase : ObriRo.FormBase
{
}
