/*
 * Builds a read-only summary of a stored survey response. The constructor fetches the response for
 * the current location and the survey's sequence id, then deserializes its JSON into a read-only
 * survey. Initialise then appends a heading, photos and answers for each question that has
 * photographs or an answered component. The component always reports itself complete and valid.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Lormera.Model;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Lormera.Model.Interfaces;
using Android.Content.Res;
using Android.Graphics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Lormera.Components.UI
{
    public class ReviewComponent: ValidationLayout, IValidation
    {
        IQuestionComponent questionComponent;
        List<Option> options;
        MainActivity MainActivity;
        Response response;
        Survey survey;
        BaseSurveyReadOnly responseSurvey;

        public delegate void ValidationChanged();

        public event ValidationChanged OnValidationChanged;

        /// <summary>
        /// Needs a survey with a SequenceId, a current location id and a non-null component,
        /// because each is dereferenced without checks.
        /// </summary>
        public ReviewComponent(Context context, IQuestionComponent component = null, MainActivity mainActivity= null, int sequenceId = 1, Survey survey = null)
            : base(context)
        {
            this.questionComponent = component;
            this.MainActivity = mainActivity;
            this.survey = survey;
            // Surveys have only been answered and stored once
            this.response = Database.GetResponseForLocationAndSequenceId(CurrentUserIdentity.CurrentLocationId.Value, survey.SequenceId.Value
                , 1);
            // So through the magic of serialization create a read only survey
            this.responseSurvey = JsonConvert.DeserializeObject<BaseSurveyReadOnly>(response.ResponseJSON);
            this.Initialise();

        }

        void Initialise()
        {
            // Gives the wrapped component a ReviewAnswer when it has none; the component is not
            // used otherwise here.
            if (questionComponent.Answer == null)
                questionComponent.Answer = new ReviewAnswer();

            this.Orientation = Orientation.Vertical;


            // iterate through all questions and component answers
            foreach (var list in responseSurvey.JobQuestionsCollection)
            {
                foreach (var question in list)
                {
                    // A question is shown if it has any photograph, or any component whose answer
                    // has at least one response; a question with no photos and only empty answers
                    // is skipped.
                    bool include = false;
                    if (question.Photographs != null && question.Photographs.Any())
                        include = true;

                    // check our data available
                    foreach (var comp in question.QuestionComponents)
                    {
                        if (comp.Answer != null && comp.Answer.Responses.Any())
                        {
                            include = true;
                        }
                    }


                    // we need something to report on.
                    if (include)
                    {
                        // show the question heading
                        var l = new TextView(base.Context);
                        // Dimension resources come back in pixels, so they are divided by density
                        // before being set as TextSize: 36 px at density 2 gives 18.
                        l.TextSize = this.Resources.GetDimension(Resource.Dimension.questionTextSize) / this.Resources.DisplayMetrics.Density;
                        l.SetTypeface(null, TypefaceStyle.Bold);
                        l.Text = question.QuestionDisplayNumber + " : " + question.QuestionTitle;
                        this.AddView(l);

                        // display any images
                        if (question.Photographs != null && question.Photographs.Any())
                        {
                            var imgLinear = new LinearLayout(base.Context);
                            imgLinear.Orientation = Orientation.Horizontal;
                            // Files missing from the image folder are skipped silently; existing
                            // ones are decoded and displayed at 160 by 220 dp.
                            foreach (string file in question.Photographs)
                            {
                                if (System.IO.File.Exists(System.IO.Path.Combine(Database.ImagePath , file)))
                                {
                                    var bitmap = BitmapFactory.DecodeFile(System.IO.Path.Combine(Database.ImagePath, file));
                                    var img = new ImageView(base.Context);
                                    img.SetImageBitmap(bitmap);

                                    float width = 160 * Resources.DisplayMetrics.Density;
                                    float height = 220 * Resources.DisplayMetrics.Density;

                                    var lp = new LinearLayout.LayoutParams((int)width, (int)height);
                                    lp.SetMargins(4, 0, 4, 0);

                                    img.LayoutParameters = lp;

                                    imgLinear.AddView(img);
                                }
                            }
                            this.AddView(imgLinear);

                        }

                        foreach (var comp in question.QuestionComponents)
                        {
                            // A component with an answer gets its title even if none of its
                            // responses match an option.
                            if (comp.Answer != null)
                            {

                                var componentTitle = new TextView(base.Context);
                                componentTitle.Text = comp.ComponentTitle;
                                componentTitle.TextSize = this.Resources.GetDimension(Resource.Dimension.componentTextSize) / this.Resources.DisplayMetrics.Density;
                                componentTitle.SetTypeface(null, TypefaceStyle.Bold);
                                this.AddView(componentTitle);

                                foreach (var option in comp.Options)
                                {
                                    // Responses are matched to options by optionGuid against
                                    // ComponentAnswerId. Several responses for one option each get
                                    // their own line, and lines follow option order.
                                    if (comp.Answer != null && comp.Answer.Responses.Any(r => r.optionGuid == option.ComponentAnswerId))
                                    {
                                        foreach(var resp in comp.Answer.Responses.Where(r => r.optionGuid == option.ComponentAnswerId))
                                        {
                                            var textView = new TextView(base.Context);
                                            textView.TextSize = this.Resources.GetDimension(Resource.Dimension.componentTextSize) / this.Resources.DisplayMetrics.Density;
                                            var prefix = string.Empty;
                                            // For value questions each line starts with the
                                            // option's value, so option Width with response 12
                                            // shows "Width: 12".
                                            if (comp.QuestionType == "value")
                                            {
                                                prefix = option.Value + ": ";
                                            }
                                            textView.Text = prefix + resp.value;
                                            this.AddView(textView);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            this.Validate();
        }

        public bool IsComplete
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always sets Valid, matching IsComplete, because the summary holds only text and images
        /// and no inputs.
        /// </summary>
        void Validate()
        {
            this.SetState(ValidationStates.Valid);
        }
    }
}
