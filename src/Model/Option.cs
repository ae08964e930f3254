/*
 * One choice in a component: ComponentAnswerId ties responses to it, Value is its shown text, and
 * FilterSet, empty by default, decides where ValueComponent shows it.
 */
using System;
using System.Collections.Generic;

namespace Lormera.Model
{
    public class Option
    {
        public Guid ComponentAnswerId { get; set; }
        public string Value { get; set; }
        public bool CanLink { get; set; }
        public Guid? LinkTo { get; set; }
        public bool IsDisplayed { get; set; }
        public bool IsNumeric { get; set; }
        public List<Filter> FilterSet { get; set; } = new List<Filter>();

        /// <summary>
        /// Spinners show an option by its value.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }
}
