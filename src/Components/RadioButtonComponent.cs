using Android.Content;
using Android.Views;
using Android.Widget;
using Lormera.Model;
using Lormera.Model.Interfaces;

namespace Lormera.Components
{
    /// <summary>
    /// Answer control with one radio button per option in a group; the checked option is the one
    /// response.
    /// </summary>
    public class RadioButtonComponent : CheckBoxComponent
    {
        public RadioButtonComponent(Context context, IQuestionComponent component = null, int sequenceId = 1) : base(context, component, sequenceId)
        {
        }

        protected override Answer NewAnswer()
        {
            return new Answer { SingleResponse = true };
        }

        protected override ViewGroup NewOptionHolder()
        {
            RadioGroup group = new RadioGroup(this.Context);
            this.AddView(group);
            return group;
        }

        protected override CompoundButton NewOptionButton()
        {
            return new RadioButton(this.Context);
        }
    }
}
