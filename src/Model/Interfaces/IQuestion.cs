/*
 * Lets code read a question's repeat component id and its components.
 */
using System;
using System.Collections.Generic;

namespace Lormera.Model.Interfaces
{
    public interface IQuestion
    {
        Guid? RepeatComponent { get; set; }
        List<QuestionComponent> QuestionComponents { get; set; }
    }
}
