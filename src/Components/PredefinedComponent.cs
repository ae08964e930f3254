using Android.Content;
using Android.Widget;
using Google.Android.Material.Button;
using Newtonsoft.Json;
using Lormera.Fragments;
using Lormera.Model;
using Lormera.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Lormera.Components
{
    /// <summary>
    /// Drop-down answer control for one question component; the first entry is always a
    /// placeholder, so spinner positions are one above option indexes.
    /// </summary>
    public class PredefinedComponent : ValidationLayout, IValidation
    {
        public delegate void ValidationChanged();

        public event ValidationChanged OnValidationChanged;

        private IQuestionComponent questionComponent { get; set; }

        private System.Collections.Generic.List<Option> options;

        private MainActivity MainActivity;

        private Spinner spinner;

        public PredefinedComponent(Context context, IQuestionComponent component = null, MainActivity mainActivity = null, int sequenceId = 1) : base(context)
        {
            this.questionComponent = component;
            this.MainActivity = mainActivity;
            Initialise();
        }

        private void Initialise()
        {
            // A component arriving without an answer gets an empty one here, so later code can
            // read Responses without a null check.
            if (this.questionComponent.Answer == null)
                this.questionComponent.Answer = new PredefinedAnswer();


            this.Orientation = Orientation.Vertical;

            //create label (non-editable)
            TextView label = new TextView(this.Context);
            label.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            label.TextSize = this.Resources.GetDimension(Resource.Dimension.font_size_medium) / this.Resources.DisplayMetrics.Density;
            label.Text = this.questionComponent.ComponentTitle;
            this.AddView(label);

            //create spinner
            spinner = new Spinner(this.Context);
            // Placeholder at position 0 carries Guid.Empty, which is what a deselect removes in
            // Spinner_ItemSelected.
            options = new System.Collections.Generic.List<Option> { new Option { Value = "--- Select option ---", ComponentAnswerId = Guid.Empty } };
            // Options are sorted by Value after the placeholder, so adapter positions differ from
            // the order in questionComponent.Options.
            options.AddRange(questionComponent.Options.OrderBy(option => option.Value));

            var dataAdapter = new ArrayAdapter<Model.Option>(this.Context, Resource.Layout.support_simple_spinner_dropdown_item, options);
            spinner.Adapter = dataAdapter;

            if (questionComponent.Answer.Responses.Any() && questionComponent.Answer.Responses[0].optionGuid != null)
            {
                // A saved optionGuid that matches no option, for instance after the option list
                // changes, is cleared as choosing the placeholder does.
                int savedPosition = options.FindIndex(o => o.ComponentAnswerId == questionComponent.Answer.Responses[0].optionGuid.Value);
                if (savedPosition >= 0)
                    spinner.SetSelection(savedPosition);
                else
                    this.questionComponent.Answer.RemoveResponse(Guid.Empty);
            }

            // Handler is attached after restoring the selection, so restoring does not write a new
            // response by itself.
            spinner.ItemSelected += Spinner_ItemSelected;

            // Colour is set before the spinner is added; optional components keep the default
            // white background.
            this.Validate();
            this.AddView(spinner);
        }

        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var s = sender as Spinner;

            // Position 0 is the placeholder, so choosing it clears the answer instead of recording
            // an option.
            if (s.SelectedItemPosition == 0)
            {
                this.questionComponent.Answer.RemoveResponse(Guid.Empty);
            }
            else
            {
                // Index straight into options: position and list index match because the adapter
                // was built from this same list.
                var option = options[s.SelectedItemPosition];
                this.questionComponent.Answer.AddResponse(option.Value, option.ComponentAnswerId);
            }

            this.Validate();

            if (OnValidationChanged != null)
            {
                OnValidationChanged();
            }
        }

        /// <summary>
        /// Return index the currently selected option in the questionOptions list
        /// For example, if panel is, the 3rd selected, and hence the 3rd option in its respective list, Index = 2
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                // Spinner entries are sorted after the placeholder, so the shown option is looked
                // up in the option list. Returns -1 while the placeholder is shown.
                return this.questionComponent.Options.IndexOf(options[this.spinner.SelectedItemPosition]);
            }
        }

        /// <summary>
        /// Sets the currently selected option in the questionOptions list
        /// </summary>
        /// <param name="idx">Index that corresponds to the index of the panel selection in questionPanels list. For example, if panel is, the 3rd selected, and hence the 3rd item in the list, idx = 2</param>
        public void SetSelectedIndex(int idx)
        {
            // Passing -1 selects the placeholder.
            spinner.SetSelection(idx < 0 ? 0 : options.IndexOf(this.questionComponent.Options[idx]));
        }

        public bool IsComplete
        {
            get
            {
                // Optional components count as complete even with no response.
                if (this.questionComponent.Optional)
                {
                    return true;
                }
                else
                {
                    return (this.questionComponent.Answer.Responses.Any());
                }           
            }
        }

        private void Validate()
        {
            // Optional components never change colour, so they stay in the state set by the base
            // constructor.
            if (!this.questionComponent.Optional)
            {
                this.SetState(this.IsComplete ? ValidationStates.Valid : ValidationStates.Invalid);
            }
        }
    }
}
