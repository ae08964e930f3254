/*
 * Drives a paged survey form that shows one question at a time from survey.JobQuestionsCollection.
 * The position is held by CurrentRepeatNumber, which picks the question set, and
 * SelectedQuestionIndex, which picks the question inside that set. The Next and Back buttons call
 * NextQuestion and PreviousQuestion, which first run SaveCurrentQuestion, then move those two
 * indexes, then call DisplayCurrentQuestion to rebuild the view and store the survey. A local
 * navigationStack records each position shown, so Back retraces the path actually taken, including
 * jumps through option links. Saving a repeater question can append cloned question sets for extra
 * responses, and a skip option removes the remaining questions of a set.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Lormera.Components;
using Lormera.Model;
using Lormera.Model.Database;
using Lormera.Model.Interfaces;
using static Lormera.Components.QuestionComponent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormera.Fragments
{
    public class SurveyFragment : AndroidX.Fragment.App.Fragment, IActivityFragment
    {
        /// <summary>
        /// This is the shared state of the fragment. Every navigation method reads and changes its
        /// two position indexes, and Database.StoreSurvey persists them.
        /// </summary>
        public Survey survey { get; set; }
        private TextView QuestionText { get; set; }
        private TextView SectionName { get; set; }
        private TextView GuidanceText { get; set; }
        private Button BackButton { get; set; }
        private Button NextButton { get; set; }
        private LinearLayout ComponentHolder { get; set; }
        public MainActivity MainActivity { get; set; }
        /// <summary>
        /// Rebuilt on every display. ValidateNavigationButtons reads its IsComplete, so it must be
        /// assigned before the buttons are checked.
        /// </summary>
        private Components.QuestionComponent questionComponent { get; set; }
        /// <summary>
        /// Null when the current question's RepeatComponent names one of its own components;
        /// ValidateNavigationButtons treats null as no photo requirement.
        /// </summary>
        private Components.UI.PhotoImageStrip photoImageStrip { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Holds the positions visited, oldest first, and the top entry is the question on screen.
        /// Back is enabled only with at least two entries, because PreviousQuestion pops the top
        /// entry and returns to the one below it.
        /// </summary>
        List<NavigationStackItem> navigationStack = new List<NavigationStackItem>();

        /// <summary>
        /// When resuming inside the first question set, seeds the stack with every earlier index so
        /// Back can step back one question at a time. For example, SelectedQuestionIndex 3 gives
        /// entries 0, 1 and 2, and DisplayCurrentQuestion then pushes 3. With a nonzero repeat
        /// number, nothing is seeded.
        /// </summary>
        public SurveyFragment(Survey survey)
        {
            this.survey = survey;
            if (survey.CurrentRepeatNumber != 0 || survey.SelectedQuestionIndex != 0)
            {
                if (survey.CurrentRepeatNumber == 0)
                {
                    for (int i = 0; i < survey.SelectedQuestionIndex; i++)
                    {
                        NavigationStackItem item = new NavigationStackItem();
                        item.CurrentRepeatNumber = 0;
                        item.SelectedQuestionIndex = i;
                        navigationStack.Add(item);
                    }
                }
            }
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            return inflater.Inflate(Resource.Xml.survey_form_component, container, attachToRoot: false);
        }

        public override void OnViewCreated(View view, Bundle? savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Views are looked up through the hosting Activity rather than the inflated view, so
            // they must be reachable in the activity's hierarchy when this runs.
            QuestionText = Activity.FindViewById<TextView>(Resource.Id.question_text);
            SectionName = Activity.FindViewById<TextView>(Resource.Id.section_name_text);
            GuidanceText = Activity.FindViewById<TextView>(Resource.Id.guidance_text);
            BackButton = Activity.FindViewById<Button>(Resource.Id.back_button);
            NextButton = Activity.FindViewById<Button>(Resource.Id.next_button);
            ComponentHolder = Activity.FindViewById<LinearLayout>(Resource.Id.questioner);

            BackButton.Click += (s, e) =>
            {
                PreviousQuestion();
            };

            NextButton.Click += (s, e) =>
            {
                NextQuestion();
            };

            // The first render comes after the view fields and button handlers are set, since
            // DisplayCurrentQuestion and ValidateNavigationButtons use them.
            DisplayCurrentQuestion();
        }

        private void DisplayCurrentQuestion()
        {
            // Stores the survey each time a question is shown, so the stored copy carries the
            // current position.
            Model.Database.Database.StoreSurvey(survey, false);

            // Pushes only when the top entry's index or repeat number differs from the current one.
            if (navigationStack.Any() == false || ((navigationStack[navigationStack.Count - 1].SelectedQuestionIndex != survey.SelectedQuestionIndex) ||
                    (navigationStack[navigationStack.Count - 1].CurrentRepeatNumber != survey.CurrentRepeatNumber)))
            {
                // Records the position. Showing the position already on top, as after Back, does
                // not add a duplicate.
                navigationStack.Add(new NavigationStackItem { CurrentRepeatNumber = survey.CurrentRepeatNumber.Value, SelectedQuestionIndex = survey.SelectedQuestionIndex });
            }

            QuestionText.Text = survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].QuestionDisplayNumber + ": " + survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].QuestionTitle;
            // Shows the section label only for repeated surveys, only past the repeater question
            // or in any later set, and never for questions flagged ExcludeFromRepeats. For
            // example, with the repeater at index 4 of set 0, index 5 shows the label and index 4
            // does not.
            if (survey.HasRepeatedSurveys == true && (survey.CurrentRepeatNumber > 0 || survey.SelectedQuestionIndex > survey.QuestionWhereRepeatStarted.SelectedQuestionIndex) && survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].ExcludeFromRepeats != true)
            {
                SectionName.Text = "Section: " + GetRepeatName();
                SectionName.Visibility = ViewStates.Visible;
            }
            else
            {
                SectionName.Visibility = ViewStates.Gone;
            }
            // Clears the previous question's component and photo strip before the new ones are
            // added.
            ComponentHolder.RemoveAllViews();

            if (!string.IsNullOrEmpty(survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].QuestionGuidance))
            {
                GuidanceText.Text = survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].QuestionGuidance;
                GuidanceText.Visibility = ViewStates.Visible;
            }
            else
            {
                GuidanceText.Visibility = ViewStates.Gone;
            }
            questionComponent = new Components.QuestionComponent(Context, survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex], this.MainActivity, survey);
            // Any change in the answer's completeness re-checks the Next button.
            questionComponent.OnValidationChanged += Qc_OnValidationChanged;
            ComponentHolder.AddView(questionComponent);

            // The photo strip is added unless the question's RepeatComponent names one of its own
            // components, so a repeater question offers no photographs. Existing Photographs are
            // loaded into the strip before the add and delete handlers are attached.
            if (!survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].RepeatComponent.HasValue || !survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].QuestionComponents.Any(c => c.ComponentId == survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].RepeatComponent.Value))
            {
                photoImageStrip = new Components.UI.PhotoImageStrip(Context);

                if (survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].Photographs != null)
                {
                    foreach (string photo in survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].Photographs)
                    {
                        photoImageStrip.UpdateViewWithNewPhoto(photo, true);
                    }
                }
                photoImageStrip.OnPhotoDeleted += PhotoImageStrip_OnPhotoDeleted;
                photoImageStrip.OnPhotoAdded += PhotoImageStrip_OnPhotoAdded;
                // When RequirePhotograph is true, at least one photo is needed and validation is
                // on; otherwise the strip never blocks Next.
                if (survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].RequirePhotograph == true)
                {
                    photoImageStrip.MinimumPhotos = 1;
                    photoImageStrip.PerformsValidation = true;
                }
                else
                {
                    photoImageStrip.MinimumPhotos = 0;
                    photoImageStrip.PerformsValidation = false;
                }

                ComponentHolder.AddView(photoImageStrip);
            }
            else
            {
                photoImageStrip = null;
            }
            ValidateNavigationButtons();
        }

        /// <summary>
        /// If the question has a repeat component, use it to get the name of the section
        /// </summary>
        /// <returns></returns>
        private string GetRepeatName()
        {
            // Searches the first question set for the repeater question and returns its response
            // at CurrentRepeatNumber, so set n is labelled with the nth repeater response. For
            // example, with responses "A" and "B", set 1 shows "B".
            foreach (var question in survey.JobQuestionsCollection[0])
            {
                if (question.RepeatComponent.HasValue && question.QuestionComponents.Any(c => c.ComponentId == question.RepeatComponent.Value))
                {
                    return question.QuestionComponents.Single(c => c.ComponentId == question.RepeatComponent.Value).Answer.Responses[survey.CurrentRepeatNumber.Value].value;
                }
            }
            return "Not found";
        }

        /// <summary>
        /// Records the new photo on the current question, registers it against the job and stores
        /// the survey. It then re-checks Next, because a required photo may now be present.
        /// </summary>
        private void PhotoImageStrip_OnPhotoAdded(string filename)
        {
            survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].AddPhotograph(filename);
            Database.AddPhotograph(filename, survey.JobId.Value);
            Database.StoreSurvey(survey, false);
            ValidateNavigationButtons();
        }

        private void PhotoImageStrip_OnPhotoDeleted(string filename)
        {
            // This mirrors the add handler: the photo is removed from the question and the job,
            // the survey is stored, and Next may become disabled if a required photo is gone.
            survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex].RemovePhotograph(filename);
            Database.DeletePhotograph(filename, survey.JobId.Value);
            Database.StoreSurvey(survey, false);
            ValidateNavigationButtons();
        }

        private void ValidateNavigationButtons()
        {
            // True only at the last index of the last set. In that case Next is labelled FINISH.
            bool lastQuestion = survey != null && survey.CurrentRepeatNumber == survey.JobQuestionsCollection.Count - 1 && survey.SelectedQuestionIndex == survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value].Count - 1;
            if (lastQuestion)
            {
                NextButton.Text = "FINISH";
            }
            else
            {
                NextButton.Text = "NEXT";
            }

            BackButton.Enabled = survey != null && navigationStack.Count > 1;
            // Next needs a complete answer, a valid photo strip if one is shown, and a following
            // position. The last question also counts, so FINISH can be pressed. For example, with
            // 2 sets of 5, at set 1 index 4 only lastQuestion enables it.
            NextButton.Enabled = survey != null && questionComponent.IsComplete && (photoImageStrip == null || photoImageStrip.IsValidated) && (survey.SelectedQuestionIndex < survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value].Count - 1 || survey.CurrentRepeatNumber < survey.JobQuestionsCollection.Count - 1 || lastQuestion);
        }

        private void Qc_OnValidationChanged()
        {
            ValidateNavigationButtons();
        }

        private void NextQuestion()
        {
            Guid? linkToQuestion;

            // Saves first, because saving can add or remove question sets, and that changes the
            // end check and the indexes used below.
            SaveCurrentQuestion();

            // On the last question, calls MainActivity.LoadFragment with
            // FragmentStore.SurveyFragment and returns without displaying another question.
            if (survey.CurrentRepeatNumber == survey.JobQuestionsCollection.Count - 1 && survey.SelectedQuestionIndex == survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value].Count - 1)
            {
                this.MainActivity.LoadFragment(FragmentStore.SurveyFragment);
                return;
            }

            linkToQuestion = null;

            var currentQuestion = survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex];
            // Takes the first option LinkTo found among the selected responses, scanning
            // components and their responses in order. First throws if a response's optionGuid
            // matches no option.
            foreach (var questionComponent in currentQuestion.QuestionComponents)
            {
                foreach (var response in questionComponent.Answer.Responses)
                {
                    Guid? option = questionComponent.Options.First(o => response.optionGuid == o.ComponentAnswerId).LinkTo;
                    if (option.HasValue)
                    {
                        linkToQuestion = option;
                        break;
                    }
                }
                if (linkToQuestion.HasValue)
                    break;
            }

            if (!linkToQuestion.HasValue)
            {
                // With no option link, the question's own NextQuestion is used.
                linkToQuestion = currentQuestion.NextQuestion;
            }

            if (linkToQuestion.HasValue)
            {
                // The jump stays inside the current set, and Single throws unless exactly one
                // question there has that id.
                survey.SelectedQuestionIndex = survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value].IndexOf(survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value].Single(q => q.QuestionIdPK == linkToQuestion));
            }
            else
            {
                survey.SelectedQuestionIndex++;
                // Running past the end of a set moves on to index 0 of the next repeat, passing
                // over sets that a skip left empty.
                while (survey.SelectedQuestionIndex >= survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value].Count)
                {
                    survey.SelectedQuestionIndex = 0;
                    survey.CurrentRepeatNumber = survey.CurrentRepeatNumber + 1;
                }
            }
            DisplayCurrentQuestion();
        }

        private void PreviousQuestion()
        {
            SaveCurrentQuestion();

            // Pops the current position and shows the one now on top. DisplayCurrentQuestion will
            // not push it again, since it matches the top entry.
            navigationStack.RemoveAt(navigationStack.Count - 1);

            survey.SelectedQuestionIndex = navigationStack[navigationStack.Count - 1].SelectedQuestionIndex;
            survey.CurrentRepeatNumber = navigationStack[navigationStack.Count - 1].CurrentRepeatNumber;
            DisplayCurrentQuestion();
        }

        /// <summary>
        /// Applies what the current answer does to the survey's structure. A repeater with several
        /// responses grows JobQuestionsCollection, and skip responses prune sets. The survey is
        /// stored at the end in every case.
        /// </summary>
        private void SaveCurrentQuestion()
        {
            Guid? surveyRepeaterComponentId = null;
            var question = survey.JobQuestionsCollection[survey.CurrentRepeatNumber.Value][survey.SelectedQuestionIndex];

            // Identify if this question is repeated
            if (question.RepeatComponent.HasValue && question.QuestionComponents.Any(c => c.ComponentId == question.RepeatComponent.Value))
            {
                surveyRepeaterComponentId = question.RepeatComponent.Value;
            }

            // Copy questions for any results from a repeated component.
            if (surveyRepeaterComponentId.HasValue)
            {
                // Repeats are built only when the repeater has more than one response. The first
                // response reuses the existing questions, and each further response without a set
                // adds one cloned set.
                if (question.QuestionComponents.Single(c => c.ComponentId == surveyRepeaterComponentId.Value).Answer.Responses.Count > 1)
                {
                    survey.HasRepeatedSurveys = true;
                    // Remembers the repeater's position in set 0, which DisplayCurrentQuestion
                    // uses to decide when the section label appears.
                    survey.QuestionWhereRepeatStarted = new NavigationStackItem { CurrentRepeatNumber = 0, SelectedQuestionIndex = survey.SelectedQuestionIndex };
                    int startCloneIndex = survey.SelectedQuestionIndex + 1;

                    int responseIndex = 0;

                    // Copy questions that happen AFTER the repeater until end of survey
                    // Get a temporary list of all the remaining questions after this one
                    var tempQuestionCollection = Model.Database.Database.GetQuestionsToMoveToEnd(survey, startCloneIndex);

                    // Remove these collections from the end section before we start adding in new clones
                    int endOfListIndex = survey.JobQuestionsCollection.Count - 1;
                    foreach (var q in tempQuestionCollection)
                    {
                        // Remove older questions from the end of collection
                        survey.JobQuestionsCollection[endOfListIndex].Remove(q);
                    }

                    // Add clones to survey where there are repeat options, excluding the sections which already exist:
                    // response i matches question set i, so saving the repeater again adds none
                    foreach (IResponseItem item in question.QuestionComponents.Single(c => c.ComponentId == surveyRepeaterComponentId.Value).Answer.Responses)
                    {
                        // For example, with three responses and one existing set, response 0 is
                        // matched by that set, while responses 1 and 2 each add a clone built with
                        // that response's value, giving three sets.
                        if (responseIndex >= survey.JobQuestionsCollection.Count)
                        {
                            // Add new collection
                            survey.JobQuestionsCollection.Add(
                                Model.Database.Database.CloneQuestions(survey.Questions, startCloneIndex, QuestionCloneType.RepeatClone, item.value));
                        }
                        responseIndex++;

                    }

                    // Re-add the end of the survey back to the last questions set
                    int lastQuestionsIndex = survey.JobQuestionsCollection.Count - 1;
                    foreach (var q in tempQuestionCollection)
                    {
                        // Re-attaches the tail to whichever set is now last, so the closing
                        // questions follow every repeat.
                        survey.JobQuestionsCollection[lastQuestionsIndex].Add(q);
                    }
                }
            }

            // If we answered with a skip, actually remove the questions from the QuestionCollections
            if (surveyRepeaterComponentId.HasValue)
            {
                var responseComponent = question.QuestionComponents.Single(c => c.ComponentId == surveyRepeaterComponentId.Value);
                // For each response whose selected option carries the FilterSet entry
                // {SKIP_SURVEY} with value "1", set i is pruned. In set 0 pruning starts after the
                // repeater, and in later sets it starts at index 0. Questions with
                // ExcludeFromRepeats true are kept.
                for (int i = 0; i < responseComponent.Answer.Responses.Count; i++)
                {
                    if (responseComponent.Options.Single(o => responseComponent.Answer.Responses[i].optionGuid == o.ComponentAnswerId).FilterSet.Any(f => f.Key == "{SKIP_SURVEY}" && f.Value == "1"))
                    {
                        // The questions are collected first and removed afterwards, so the set is
                        // not changed while it is being indexed.
                        List<Question> questionsToDelete = new List<Question>();
                        int start = survey.SelectedQuestionIndex + 1;
                        if (i > 0)
                        {
                            start = 0;
                        }
                        // Go from where we are now in the collection of questions
                        for (int questionIndex = start; questionIndex < survey.JobQuestionsCollection[i].Count; questionIndex++)
                        {
                            if (survey.JobQuestionsCollection[i][questionIndex].ExcludeFromRepeats != true)
                            {
                                questionsToDelete.Add(survey.JobQuestionsCollection[i][questionIndex]);
                            }
                        }

                        foreach (var d in questionsToDelete)
                        {
                            survey.JobQuestionsCollection[i].Remove(d);
                        }
                    }
                }
            }
            Database.StoreSurvey(survey, false);
        }
    }
}
