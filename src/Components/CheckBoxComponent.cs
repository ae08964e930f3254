/*
 * Builds a vertical answer control: a bold title, then one toggle button per option of the
 * question component, whose checked state is read from and written back to the component's Answer.
 * Subclasses choose the answer kind, the view that holds the buttons and the button type by
 * overriding three factory methods. The constructor calls these through Initialise, so an override
 * runs before the subclass's own constructor body. Each toggle adds or removes that option's
 * response, then sets the valid or invalid state and raises OnValidationChanged so a listener can
 * recheck IsComplete.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Lormera.Model;
using Lormera.Model.Interfaces;
using System.Linq;

namespace Lormera.Components
{
    /// <summary>
    /// Answer control with one checkbox per option; each checked option is a response.
    /// </summary>
    public class CheckBoxComponent : ValidationLayout, IValidation
    {
        public delegate void ValidationChanged();

        public event ValidationChanged OnValidationChanged;

        private IQuestionComponent questionComponent { get; set; }

        private int sequenceId;

        public CheckBoxComponent(Context context, IQuestionComponent component = null, int sequenceId = 1) : base(context)
        {
            this.questionComponent = component;
            // sequenceId is stored before Initialise so that the button handlers pass it to every
            // response they add.
            this.sequenceId = sequenceId;
            Initialise();
        }

        protected virtual Answer NewAnswer()
        {
            return new Answer();
        }

        protected virtual ViewGroup NewOptionHolder()
        {
            return this;
        }

        protected virtual CompoundButton NewOptionButton()
        {
            return new CheckBox(this.Context);
        }

        private void Initialise()
        {
            // An answer is created only when none exists, so a resumed component keeps its stored
            // responses, and those set the buttons' starting state below.
            if (this.questionComponent.Answer == null)
                this.questionComponent.Answer = NewAnswer();

            this.Orientation = Orientation.Vertical;

            //create label (non-editable)
            TextView label = new TextView(this.Context);
            label.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            // GetDimension gives pixels, and dividing by density turns them back into the unit
            // TextSize takes; for example, 32 px at density 2 gives 16.
            label.TextSize = this.Resources.GetDimension(Resource.Dimension.font_size_medium) / this.Resources.DisplayMetrics.Density;
            label.Text = this.questionComponent.ComponentTitle;
            this.AddView(label);

            // The base class returns itself, so the buttons go straight into this layout after the
            // label; RadioButtonComponent returns a RadioGroup that it has already added.
            ViewGroup holder = NewOptionHolder();
            foreach (Option option in this.questionComponent.Options)
            {
                CompoundButton button = NewOptionButton();
                button.Text = option.Value;
                // A button starts checked when any stored response carries this option's
                // ComponentAnswerId.
                button.Checked = this.questionComponent.Answer.Responses.Any(r => r.optionGuid == option.ComponentAnswerId);
                // The handler is attached after Checked is set, so restoring the starting state
                // adds no duplicate response.
                button.CheckedChange += (s, e) =>
                {
                    // Unchecking removes every response for this option by id; with a
                    // SingleResponse answer, checking replaces whatever response was held.
                    if (e.IsChecked)
                        this.questionComponent.Answer.AddResponse(option.Value, option.ComponentAnswerId, sequenceId);
                    else
                        this.questionComponent.Answer.RemoveResponse(option.ComponentAnswerId);

                    this.Validate();
                    OnValidationChanged?.Invoke();
                };
                holder.AddView(button);
            }
            // Validating once after building marks a required, unanswered component Invalid
            // straight away.
            this.Validate();
        }

        public bool IsComplete
        {
            get
            {
                // A single response of any option is enough; for example, one checked box out of
                // five makes a required component complete.
                return this.questionComponent.Optional || this.questionComponent.Answer.Responses.Any();
            }
        }

        private void Validate()
        {
            // Optional components never have a state set here, so they keep the state the layout
            // already had.
            if (!this.questionComponent.Optional)
            {
                this.SetState(this.IsComplete ? ValidationStates.Valid : ValidationStates.Invalid);
            }
        }
    }
}
