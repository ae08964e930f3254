namespace Lormera.Model.Interfaces
{
    /// <summary>
    /// An answer control that can tell whether its component has been answered.
    /// </summary>
    public interface IValidation
    {
        bool IsComplete { get; }
    }
}
