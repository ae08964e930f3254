/*
 * One response: its text, the option it answers, and its sequence.
 */
using System;

namespace Lormera.Model.Interfaces
{
    public interface IResponseItem
    {
        Guid? optionGuid { get; set; }
        string value { get; set; }
        int sequenceId { get; set; }
    }
}
