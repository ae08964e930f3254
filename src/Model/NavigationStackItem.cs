namespace Lormera.Model
{
    /// <summary>
    /// One visited position in a survey: the question set and the question within it.
    /// </summary>
    public class NavigationStackItem
    {
        public int CurrentRepeatNumber { get; set; }
        public int SelectedQuestionIndex { get; set; }
    }
}
