/*
 * Shows one picker question as a bold title, an Add button and a vertical list of disabled
 * buttons, one per saved response. Pressing Add opens a PickerPopupFragment through MainActivity.
 * Choosing an item appends a response with the next sequence number, closes the overlay, redraws
 * the list, recolours the layout through Validate and raises OnValidationChanged. If the answer
 * already holds responses when the component is built, the Add button is created disabled.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.Button;
using Lormera.Fragments;
using Lormera.Model;
using Lormera.Model.Interfaces;
using System;
using System.ComponentModel.Design;
using System.Linq;
using static Google.Android.Material.Button.MaterialButton;

namespace Lormera.Components
{
    public class PickerComponent : ValidationLayout, IValidation
    {
        public delegate void ValidationChanged();
        public event ValidationChanged OnValidationChanged;

        private IQuestionComponent questionComponent { get; set; }
        private MainActivity MainActivity;
        private LinearLayout _itemContainer;

        /// <summary>
        /// Set only in Initialise and read only when the Add button is created. It is not checked
        /// again after a pick, so a component that started empty keeps its Add button enabled after
        /// items are chosen.
        /// </summary>
        private bool AllowChanges = true;

        /// <summary>
        /// Initialise reads component.Answer at once, so a question component must be passed
        /// despite the null default. mainActivity is first used when Add is pressed.
        /// </summary>
        public PickerComponent(Context context, IQuestionComponent component = null, MainActivity mainActivity = null, int sequenceId = 1) : base(context)
        {
            this.MainActivity = mainActivity;
            this.questionComponent = component;
            Initialise();
        }

        private void Initialise()
        {
            // An empty PickerAnswer is created so that Responses can be counted and listed below.
            if (this.questionComponent.Answer == null)
                this.questionComponent.Answer = new PickerAnswer();

            if (questionComponent.Answer.Responses.Any())
            {
                AllowChanges = false;
            }

            this.Orientation = Orientation.Vertical;

            //create label (non-editable)
            TextView label = new TextView(this.Context);
            label.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            label.Text = this.questionComponent.ComponentTitle;
            // TextSize is taken as scaled pixels, so the pixel dimension is divided by density.
            // For example, 24 px at density 1.5 gives 16.
            label.TextSize = this.Resources.GetDimension(Resource.Dimension.font_size_medium) / this.Resources.DisplayMetrics.Density;
            this.AddView(label);


            //option button
            MaterialButton btn = new MaterialButton(this.Context);
            btn.Text = "Add";
            btn.Click += Btn_Click;
            btn.Enabled = this.AllowChanges;
            this.AddView(btn);

            //container for pop-up items
            _itemContainer = new LinearLayout(this.Context);
            _itemContainer.Orientation = Orientation.Vertical;

            this.AddView(_itemContainer);
            this.RenderItems();
            this.Validate();
        }

        /// <summary>
        /// Clears the container and rebuilds it from the current responses, so calling it after
        /// every pick cannot leave duplicate rows. The buttons are disabled and serve only as
        /// labels.
        /// </summary>
        private void RenderItems()
        {
            //Render selected items
            _itemContainer.RemoveAllViews();

            foreach (IResponseItem item in this.questionComponent.Answer.Responses)
            {
                MaterialButton btn = new MaterialButton(this.Context);
                btn.Text = item.value;
                btn.Enabled = false;
                _itemContainer.AddView(btn);
            }
        }

        private void Btn_Click(object sender, EventArgs e)
        {
            //launch popup

            var picker = new PickerPopupFragment(this.questionComponent.Options);
            picker.OnItemSelected += Ppf_OnItemSelected;

            this.MainActivity.InitialisePopover(picker, closeOnClick: true);
        }

        private void Ppf_OnItemSelected(Option option)
        {
            // The new sequence number is the response count plus one. With two responses already
            // stored, the third gets 3, which keeps numbering contiguous only while responses are
            // appended through this path.
            questionComponent.Answer.AddResponse(option.Value, option.ComponentAnswerId, this.questionComponent.Answer.Responses.Count + 1);
            MainActivity.CloseOverlay();
            this.RenderItems();

            this.Validate();

            if (OnValidationChanged != null)
            {
                OnValidationChanged();
            }
        }

        /// <summary>
        /// Optional questions never change state, so they keep the white DoNotValidate background
        /// that the base constructor set.
        /// </summary>
        private void Validate()
        {
            if (!this.questionComponent.Optional)
            {
                this.SetState(this.IsComplete ? ValidationStates.Valid : ValidationStates.Invalid);
            }
        }

        /// <summary>
        /// True for optional questions; otherwise true once at least one response exists.
        /// </summary>
        public bool IsComplete
        {
            get
            {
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
    }
}
