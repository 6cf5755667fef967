namespace UserAccessModel
{
    /// <summary>
    /// A kind of reminder a user can be alerted with.
    /// </summary>
    public class AlarmTypeModel
    {
    }
}
