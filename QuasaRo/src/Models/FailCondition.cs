namespace QuasaRo.Models
{
    /// <summary>
    /// A condition under which installing fails.
    /// </summary>
    public class FailCondition
    {
    }
}
