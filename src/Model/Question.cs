/*
 * A question in a survey, adding its id, guidance, next-question and repeat settings to
 * BaseQuestion's number, title, photographs and components. Photographs starts null, so
 * AddPhotograph creates the list on first use, and RemovePhotograph does nothing while there is no
 * list.
 */
using Lormera.Model.Interfaces;
using System;
using System.Collections.Generic;

namespace Lormera.Model
{
    public class Question : BaseQuestion, IQuestion
    {
        public Guid QuestionIdPK { get; set; }
        public string QuestionGuidance { get; set; }
        public Guid? NextQuestion { get; set; }
        public Guid? RepeatComponent { get; set; }
        public bool? RepeatSurveyPerResponse { get; set; }
        public bool? ExcludeFromRepeats { get; set; }
        public bool? RequirePhotograph { get; set; }

        public void AddPhotograph(string filename)
        {
            if (Photographs == null)
                Photographs = new List<string>();
            Photographs.Add(filename);
        }

        public void RemovePhotograph(string filename)
        {
            Photographs?.Remove(filename);
        }
    }
}
