namespace Lormera.Model.Interfaces
{
    /// <summary>
    /// A screen section that MainActivity loads and hands itself to.
    /// </summary>
    public interface IActivityFragment
    {
        MainActivity MainActivity { get; set; }
    }
}
