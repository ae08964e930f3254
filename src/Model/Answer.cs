using Lormera.Model.Enums;
using System;
using System.Collections.Generic;

namespace Lormera.Model
{
    /// <summary>
    /// The responses given to one question component. Stored through Newtonsoft as a plain Answer,
    /// so what sets the kinds apart lives in serialised data.
    /// </summary>
    public class Answer
    {
        public List<ResponseItem> Responses { get; set; } = new List<ResponseItem>();

        /// <summary>
        /// When set, a new response replaces the one already held.
        /// </summary>
        public bool SingleResponse { get; set; }

        public void AddResponse(string value, Guid? optionGuid, int sequenceId = 1)
        {
            if (SingleResponse)
                Responses.Clear();
            Responses.Add(new ResponseItem { value = value, optionGuid = optionGuid, sequenceId = sequenceId });
        }

        /// <summary>
        /// Removes the responses for one option; Guid.Empty removes them all.
        /// </summary>
        public void RemoveResponse(Guid optionGuid)
        {
            Responses.RemoveAll(r => optionGuid == Guid.Empty || r.optionGuid == optionGuid);
        }
    }

    public class PickerAnswer : Answer
    {
    }

    public class PredefinedAnswer : Answer
    {
        public PredefinedAnswer()
        {
            SingleResponse = true;
        }
    }

    public class ReviewAnswer : Answer
    {
    }
}
