/*
 * Builds a vertical answer control: a bold title, then a label and a text field for each option
 * that passes the filters, where each field's text is that option's single response in the
 * component's Answer. Every edit removes the option's old response and adds the new text if there
 * is any, then sets the valid or invalid state and raises OnValidationChanged. Completeness needs
 * a response for every shown option, so options hidden by the filters are never required.
 */
using Android.Content;
using Android.Widget;
using Lormera.Model;
using Lormera.Model.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Lormera.Components
{
    /// <summary>
    /// Answer control with one text field per shown option; the typed text is the option's
    /// response. With filters from a repeat, an option shows when it has no filters or shares one.
    /// </summary>
    public class ValueComponent : ValidationLayout, IValidation
    {
        public delegate void ValidationChanged();

        public event ValidationChanged OnValidationChanged;

        private IQuestionComponent questionComponent { get; set; }

        private List<Option> shownOptions;

        /// <summary>
        /// An empty filters list shows every option.
        /// </summary>
        public ValueComponent(Context context, IQuestionComponent component, int sequenceId, List<Filter> filters) : base(context)
        {
            this.questionComponent = component;

            if (this.questionComponent.Answer == null)
                this.questionComponent.Answer = new Answer();

            this.Orientation = Orientation.Vertical;

            //create label (non-editable)
            TextView label = new TextView(this.Context);
            label.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            label.TextSize = this.Resources.GetDimension(Resource.Dimension.font_size_medium) / this.Resources.DisplayMetrics.Density;
            label.Text = this.questionComponent.ComponentTitle;
            this.AddView(label);

            // An option is kept when no filters are given, when its FilterSet is empty, or when
            // any of its filters has an Id found in filters; for example, with filter Ids {3},
            // options with FilterSet Ids {} or {2,3} show and {2} does not. Only Id is compared,
            // not Key or Value.
            shownOptions = this.questionComponent.Options.Where(o => !filters.Any() || !o.FilterSet.Any() || o.FilterSet.Any(f => filters.Any(x => x.Id == f.Id))).ToList();
            foreach (Option option in shownOptions)
            {
                TextView optionLabel = new TextView(this.Context);
                optionLabel.Text = option.Value;
                this.AddView(optionLabel);

                EditText field = new EditText(this.Context);
                // Numeric options get a number keyboard that also accepts a decimal point.
                if (option.IsNumeric)
                    field.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
                // A stored response for this option restores its text; with none, the field starts
                // empty.
                field.Text = this.questionComponent.Answer.Responses.FirstOrDefault(r => r.optionGuid == option.ComponentAnswerId)?.value;
                // The handler is attached after Text is restored, so restoring adds no response.
                field.TextChanged += (s, e) =>
                {
                    // Removing before adding keeps at most one response per option; an emptied
                    // field leaves none, which makes a required component incomplete.
                    this.questionComponent.Answer.RemoveResponse(option.ComponentAnswerId);
                    if (!string.IsNullOrEmpty(field.Text))
                        this.questionComponent.Answer.AddResponse(field.Text, option.ComponentAnswerId, sequenceId);

                    this.Validate();
                    OnValidationChanged?.Invoke();
                };
                this.AddView(field);
            }
            this.Validate();
        }

        /// <summary>
        /// Complete when every shown field holds a value, or when the component is optional.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // For example, three shown options with responses for two is incomplete; with no
                // shown options, All gives true and the component counts as complete.
                return this.questionComponent.Optional || shownOptions.All(o => this.questionComponent.Answer.Responses.Any(r => r.optionGuid == o.ComponentAnswerId));
            }
        }

        private void Validate()
        {
            if (!this.questionComponent.Optional)
            {
                this.SetState(this.IsComplete ? ValidationStates.Valid : ValidationStates.Invalid);
            }
        }
    }
}
