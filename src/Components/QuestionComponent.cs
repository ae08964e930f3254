/*
 * Builds the view for one survey question. For each of the question's components it creates a
 * control chosen by the lowercased QuestionType, adds it to the layout and to componentList, and
 * forwards the control's validation events as this view's OnValidationChanged. When the question
 * repeats for a component held on another question, construction first finds that source component
 * for the survey's current repeat number. It renames the first component with the source's
 * sequence-1 response and appends copies of the sequence-1 components for every other response, so
 * each response gets its own set of controls. Those copies also receive filters drawn from the
 * options selected in the source for their sequence. IsComplete is true only when every created
 * control reports complete.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Lormera.Model;
using AndroidX.Core.Content;
using Lormera.Model.Interfaces;
using Android;
using Android.Views;
using System.Collections.Generic;
using System.Linq;
using System;
using Lormera.Components.UI;

namespace Lormera.Components
{
    public class QuestionComponent : LinearLayout
    {
        public delegate void ValidationChanged();
        public event ValidationChanged OnValidationChanged;

        public Lormera.Model.Interfaces.IQuestion Question { get; set; }
        List<IValidation> componentList = new();
        private MainActivity MainActivity;
        /// <summary>
        /// Set only when the repeated component lives on another question.
        /// GetSequenceSpecificFilters reads it, and RenderQuestion calls that method only under the
        /// same condition.
        /// </summary>
        private Model.QuestionComponent _repeatedComponentSource;
        private Survey _survey;

        /// <summary>
        /// This constructor ignores initialState and never calls Initialise, so Question stays null
        /// and nothing is rendered.
        /// </summary>
        public QuestionComponent(Context context, ValidationStates initialState) : base (context) { }

        /// <summary>
        /// survey, including its CurrentRepeatNumber, must be set whenever the question repeats for
        /// a component on another question, because UpdateQuestionWithRepeats reads both.
        /// </summary>
        public QuestionComponent(Context context, Lormera.Model.Interfaces.IQuestion question = null, MainActivity mainActivity = null, Survey survey = null) : base(context)
        {
            this.Question = question;
            this.MainActivity = mainActivity;
            this._survey = survey;
            Initialise();
        }

        public QuestionComponent(Context context, IAttributeSet attr) : base(context, attr) { }
        public QuestionComponent(Context context, IAttributeSet attr, int defStyleAttr) : base(context, attr, defStyleAttr) { }

        private void Initialise()
        {
            // With no question the layout stays empty, and IsComplete returns true because
            // componentList is empty.
            if (this.Question == null)
                return;

            this.Orientation = Orientation.Vertical;

            // Repeated components must be appended before RenderQuestion runs so that they get
            // controls of their own.
            if (this.Question.RepeatComponent != null)
            {
                UpdateQuestionWithRepeats();
            }

            RenderQuestion();
        }

        /// <summary>
        /// The Single calls throw unless exactly one question in the repeat collection holds the
        /// component, exactly one of its components has that id, and exactly one of its responses
        /// has sequenceId 1. A source with at most one response only renames the title and adds no
        /// copies.
        /// </summary>
        private void UpdateQuestionWithRepeats()
        {
            var repeatFor = Question.RepeatComponent.Value; //id of component to repeat for

            //Does this question contain the component we're repeating for?
            if (Question.QuestionComponents.Any(c => c.ComponentId == repeatFor) == true)
            {
                // The repeated component is on this question itself, so nothing is duplicated.
                // RenderQuestion's matching check also skips filters in this case.
                return;
            }
            else
            {
                //fetch the repeated component
                _repeatedComponentSource = _survey.JobQuestionsCollection[_survey.CurrentRepeatNumber.Value] //get collection by repeat number
                    .Single(q => q.QuestionComponents.Any(c => c.ComponentId == repeatFor)) //current repeatComponent is on this question
                    .QuestionComponents.Single(c => c.ComponentId == repeatFor); //fetch response item for current repeat number

                //Update start question title to include repeated data
                Question.QuestionComponents[0].ComponentTitle = _repeatedComponentSource.Answer.Responses.Single(r => r.sequenceId == 1).value;

                //Check how many responses the repeated component has
                if (_repeatedComponentSource.Answer.Responses.Count <= 1)
                {
                    //this component only had a single value, so no more repetitions needed
                    return;
                }
            }

            //Duplicate questions for sequenceId 1..n
            List<Model.QuestionComponent> components = new List<Model.QuestionComponent>();

            //Duplicate all the components for this question with a new sequenceID
            //once for each valuein the second list
            foreach (var component in Question.QuestionComponents.Where(c => c.SequenceId == 1))
            {
                // These templates copy the sequence-1 components with no answer and a placeholder
                // SequenceId. The final sequence number and title are applied when the real copies
                // are made below.
                Model.QuestionComponent newComponent = new Model.QuestionComponent
                {
                    Answer = null, //reset Answer to null
                    ComponentId = component.ComponentId,
                    ComponentTitle = component.ComponentTitle,
                    QuestionType = component.QuestionType,
                    Optional = component.Optional,
                    Options = DuplicateOptions(component.Options), //duplicate options
                    SequenceId = 0 //will be set later
                };
                components.Add(newComponent);
            }

            //OK, lets add the components
            foreach (var response in _repeatedComponentSource.Answer.Responses)
            {
                //skip sequenceIds that are already present
                if (Question.QuestionComponents.Any(c => c.SequenceId == response.sequenceId) == true)
                {
                    // Sequence numbers already present are skipped. This covers sequence 1 and any
                    // copies added when a view was built earlier for the same question object, so
                    // rebuilding does not add them twice. For example, with source responses
                    // numbered 1, 2 and 3 and two sequence-1 components, four components are
                    // added: two for sequence 2 and two for sequence 3, each titled with its
                    // response value.
                    continue;
                }

                //save value..
                var sublocation = response.value;

                //create all the components for this repeat
                foreach (var component in components)
                {
                    //create copy of component
                    Question.QuestionComponents.Add(new Model.QuestionComponent
                    {
                        Answer = null, //ensure null
                        ComponentId = component.ComponentId,
                        ComponentTitle = sublocation,
                        QuestionType = component.QuestionType,
                        Optional = component.Optional,
                        Options = DuplicateOptions(component.Options), //duplicate options
                        SequenceId = response.sequenceId
                    });
                }
            }
        }

        /// <summary>
        /// Each option is rebuilt as a new object with a new FilterSet list holding the same Filter
        /// instances. Changing one copy's list leaves the others alone, but the filters themselves
        /// are shared. A null FilterSet makes Select throw.
        /// </summary>
        private List<Option> DuplicateOptions(List<Option> source)
        {
            List<Option> newOptions = new();

            foreach (Option o in source)
            {
                Option newOption = new Option
                {
                    CanLink = o.CanLink,
                    ComponentAnswerId = o.ComponentAnswerId,
                    FilterSet = o.FilterSet.Select(f => f).ToList(),
                    IsDisplayed = o.IsDisplayed,
                    IsNumeric = o.IsNumeric,
                    LinkTo = o.LinkTo,
                    Value = o.Value
                };

                newOptions.Add(newOption); 
            }

            return newOptions;
        }

        /// <summary>
        /// Scans repeat component options for related filters, and links them to the present question
        /// Only required when a repeat is needed
        /// </summary>
        private List<Filter> GetSequenceSpecificFilters(int sequenceId)
        {
            // Gathers the filters of every source option selected under the given sequence number,
            // keeping the first filter seen for each Id. For example, if options with filters
            // {1,2} and {2,3} are both selected for sequence 2, the result is {1,2,3}.
            List<Filter> returnData = new List<Filter>();

            foreach (var option in _repeatedComponentSource.Options)
            {
                //Is this option selected in the repeat question
                if (_repeatedComponentSource.Answer.Responses.Any(r => r.optionGuid == option.ComponentAnswerId && r.sequenceId == sequenceId))
                {
                    foreach (var filter in option.FilterSet)
                    {
                        if (!returnData.Any(x => x.Id == filter.Id))
                        {
                            returnData.Add(filter);
                        }
                    }
                }
            }

            return returnData;
        }

        private void RenderQuestion()
        {
            foreach (IQuestionComponent c in this.Question.QuestionComponents)
            {
                List<Filter> filters = new();

                //This question component repeats for another question
                if (this.Question.RepeatComponent != null
                    && this.Question.QuestionComponents.Any(x => x.ComponentId == this.Question.RepeatComponent) == false)
                {
                    // Only ValueComponent receives these filters. The other control types are
                    // built without them.
                    filters = GetSequenceSpecificFilters(c.SequenceId);
                }

                // Lowercasing makes the type match ignore case. Unknown types hit continue, so
                // they get no control and do not count toward IsComplete.
                switch (c.QuestionType.ToLower())
                {
                    case "checkbox":
                        {
                            var newControl = new CheckBoxComponent(this.Context, c, c.SequenceId);
                            newControl.OnValidationChanged += ComponentValidationChanged;
                            this.componentList.Add(newControl);
                            this.AddView(newControl);
                            break;
                        }
                    case "radiobutton":
                        {
                            var newControl = new RadioButtonComponent(this.Context, c, c.SequenceId);
                            newControl.OnValidationChanged += ComponentValidationChanged;
                            this.componentList.Add(newControl);
                            this.AddView(newControl);
                            break;
                        }
                    case "value":
                        {
                            var newControl = new ValueComponent(Context, c, c.SequenceId, filters);
                            newControl.OnValidationChanged += ComponentValidationChanged;
                            this.componentList.Add(newControl);
                            this.AddView(newControl);
                            break;
                        }
                    case "predefined":
                        {
                            var newControl = new PredefinedComponent(this.Context, c, MainActivity, c.SequenceId);
                            newControl.OnValidationChanged += ComponentValidationChanged;
                            this.componentList.Add(newControl);
                            this.AddView(newControl);
                            break;
                        }
                    case "picker":
                        {
                            var newControl = new PickerComponent(Context, c, MainActivity, c.SequenceId);
                            newControl.OnValidationChanged += ComponentValidationChanged;
                            componentList.Add(newControl);
                            this.AddView(newControl);
                            break;
                        }
                    case "review":
                        {
                            var newControl = new ReviewComponent(Context, c, MainActivity, c.SequenceId, _survey);
                            // Unsubscribing a handler that was never added has no effect. Review
                            // controls therefore raise nothing here, yet they stay in
                            // componentList and still count toward IsComplete.
                            newControl.OnValidationChanged -= ComponentValidationChanged; //Don't validate on change
                            componentList.Add(newControl);
                            this.AddView(newControl);
                            break;
                        }
                    default:
                        continue;
                }
            }
        }

        private void ComponentValidationChanged()
        {
            // The event is raised without a null check, so a subscriber must be attached before
            // any child control changes.
            this.OnValidationChanged();
        }

        public bool IsComplete
        {
            get
            {
                // Stops at the first incomplete control. An empty list yields true.
                foreach (IValidation componentItem in this.componentList)
                {
                    if (!componentItem.IsComplete)
                        return false;
                }

                return true;
            }
        }
    }
}
