/*
 * The component data an answer control reads, plus the Answer it creates and writes responses
 * into.
 */
using System.Collections.Generic;

namespace Lormera.Model.Interfaces
{
    public interface IQuestionComponent
    {
        string ComponentTitle { get; set; }
        string QuestionType { get; set; }
        bool Optional { get; set; }
        int SequenceId { get; set; }
        List<Option> Options { get; set; }
        Answer Answer { get; set; }
    }
}
