/*
 * The data an answer control edits: the options list starts empty, SequenceId starts at 1, and
 * Answer stays null until a control creates one.
 */
using Lormera.Model.Interfaces;
using System;
using System.Collections.Generic;

namespace Lormera.Model
{
    public class QuestionComponent : IQuestionComponent
    {
        public Guid ComponentId { get; set; }
        public string ComponentTitle { get; set; }
        public string QuestionType { get; set; }
        public bool IsNumeric { get; set; }
        public bool Optional { get; set; }
        public int SequenceId { get; set; } = 1;
        public List<Option> Options { get; set; } = new List<Option>();
        public Answer Answer { get; set; }
    }
}
