using System.Collections.Generic;

namespace Lormera.Model
{
    /// <summary>
    /// The parts of a stored survey that a review reads back.
    /// </summary>
    public class BaseSurveyReadOnly
    {
        public List<List<BaseQuestion>> JobQuestionsCollection { get; set; }
    }

    public class BaseQuestion
    {
        public string QuestionDisplayNumber { get; set; }
        public string QuestionTitle { get; set; }
        public List<string> Photographs { get; set; }
        public List<QuestionComponent> QuestionComponents { get; set; } = new List<QuestionComponent>();
    }
}
