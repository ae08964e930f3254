using System;
using System.Collections.Generic;

namespace Lormera.Model
{
    /// <summary>
    /// A survey template, and once started a job: its questions, one question set per repeat, and
    /// where the inspector is in it.
    /// </summary>
    public class Survey
    {
        public Guid? JobId { get; set; }
        public int? LocationId { get; set; }
        public int TemplateId { get; set; }
        public int UserId { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string QRCode { get; set; }
        public int? SequenceId { get; set; }
        public int SelectedQuestionIndex { get; set; }
        public int? CurrentRepeatNumber { get; set; }
        public bool? HasRepeatedSurveys { get; set; }
        public NavigationStackItem QuestionWhereRepeatStarted { get; set; }
        public List<Question> Questions { get; set; }
        public List<List<Question>> JobQuestionsCollection { get; set; }
    }
}
