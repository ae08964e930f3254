/*
 * Implements IResponseItem with an optional option Guid, a text value and a sequence number.
 */
using Lormera.Model.Interfaces;
using System;

namespace Lormera.Model.Enums
{
    public class ResponseItem: IResponseItem
    {
        public Guid? optionGuid { get; set; }
        public string value { get; set; }
        public int sequenceId { get; set; }
    }
}
