/*
 * Runs the start screen of a survey. OnViewCreated finds the sequence field, message and template
 * list, fills the location spinner from the database, restores or sets the current location, and
 * lists that location's templates as buttons. Choosing a location stores it through
 * CurrentUserIdentity and rebuilds the buttons. A template button checks the sequence number, then
 * either loads the stored job for that location, number and type from its saved JSON, or creates,
 * stores and records a new job. In both cases it hands the survey to MainActivity to show in a
 * SurveyFragment.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lormera.Components.UI;
using Lormera.Model;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Lormera.Model.Interfaces;
using Newtonsoft.Json;

namespace Lormera.Fragments
{
    /// <summary>
    /// Survey section: choose a location and a sequence number, then a template to start a new
    /// job or resume the one stored under that number.
    /// </summary>
    public class MainPageFragment : AndroidX.Fragment.App.Fragment, IActivityFragment
    {
        /// <summary>
        /// Set by MainActivity.LoadFragment before the fragment is committed; StartSurvey uses it
        /// to move on to the survey.
        /// </summary>
        public MainActivity MainActivity { get; set; }
        private List<Location> locations;
        private EditText SequenceNumberField { get; set; }
        private TextView Message { get; set; }
        private LinearLayout TemplateContainer { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.mainPage, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SequenceNumberField = Activity.FindViewById<EditText>(Resource.Id.sequence_number_field);
            Message = Activity.FindViewById<TextView>(Resource.Id.start_survey_message);
            TemplateContainer = Activity.FindViewById<LinearLayout>(Resource.Id.template_container);
            Spinner locationSpinner = Activity.FindViewById<Spinner>(Resource.Id.location_spinner);

            locations = Database.GetLocations();
            // ConvertAll keeps the list order, so spinner position i always names locations[i].
            locationSpinner.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, locations.ConvertAll(l => l.LocationName));
            // The stored choice is restored; with none yet, the first location shown is the current one.
            if (CurrentUserIdentity.ReadCurrentLocation() && CurrentUserIdentity.CurrentLocationIndex >= 0)
                locationSpinner.SetSelection(CurrentUserIdentity.CurrentLocationIndex.Value);
            else if (locations.Count > 0)
                CurrentUserIdentity.SetCurrentLocation(0, locations[0].LocationId);

            locationSpinner.ItemSelected += (s, e) =>
            {
                // The position is stored to restore the spinner next time, and the id is what the
                // templates are read by.
                CurrentUserIdentity.SetCurrentLocation(e.Position, locations[e.Position].LocationId);
                ShowTemplates();
            };
            // Fills the template list for the restored or default location without waiting for a
            // selection.
            ShowTemplates();
        }

        private void ShowTemplates()
        {
            // Clearing first stops buttons from piling up on a location change; with no current
            // location, such as when there are no locations at all, the list stays empty.
            TemplateContainer.RemoveAllViews();
            if (!CurrentUserIdentity.CurrentLocationId.HasValue)
                return;

            foreach (SurveyTemplate template in Database.GetSurveyTemplates(CurrentUserIdentity.CurrentLocationId.Value))
            {
                TemplateTypeButton button = new TemplateTypeButton(Context, template);
                // The type id comes from the database for each template and location, and a job's
                // sequence number is kept under that type.
                button.SurveyTypeId = Database.StageTypeNameForTemplate(template.TemplateId, CurrentUserIdentity.CurrentLocationId.Value).TypeId;
                button.Click += delegate
                {
                    // The type id is read from the button at click time; template is the foreach
                    // variable, which each handler captures separately.
                    StartSurvey(template, button.SurveyTypeId.Value);
                };
                TemplateContainer.AddView(button);
            }
        }

        private void StartSurvey(SurveyTemplate template, int typeId)
        {
            // An empty or non-integer sequence number shows the message and starts nothing; for
            // example, "12a" fails and "12" gives 12.
            if (!int.TryParse(SequenceNumberField.Text, out int sequenceId))
            {
                Message.Visibility = ViewStates.Visible;
                return;
            }
            Message.Visibility = ViewStates.Gone;

            int locationId = CurrentUserIdentity.CurrentLocationId.Value;
            Survey survey;
            // An existing job for this location, sequence number and type is resumed from its
            // stored JSON, with its answers and position.
            if (Database.SequenceIdExists(SequenceNumberField.Text, locationId, typeId))
            {
                survey = JsonConvert.DeserializeObject<Survey>(Database.GetResponseForLocationAndSequenceId(locationId, sequenceId, typeId).ResponseJSON);
            }
            else
            {
                // A new job starts from a fresh copy of the template, gets a new JobId and begins
                // at repeat 0.
                survey = Database.GetSurveyTemplate(template.TemplateId);
                survey.JobId = Guid.NewGuid();
                survey.LocationId = locationId;
                survey.TemplateId = template.TemplateId;
                survey.UserId = CurrentUserIdentity.CurrentUser.UserId;
                survey.SequenceId = sequenceId;
                survey.CurrentRepeatNumber = 0;
                // JobQuestionsCollection holds one question list per repeat; index 0 is the first,
                // cloned from the template's questions.
                survey.JobQuestionsCollection = new List<List<Question>> { Database.CloneQuestions(survey.Questions, 0, QuestionCloneType.InitialClone, null) };
                // The survey and its sequence record are both stored before the survey is shown,
                // so the record links this job's id to its location, type and sequence number.
                Database.StoreSurvey(survey, true);
                Database.StoreSurveySequenceRecord(new SurveySequenceRecord { QRGuid = survey.JobId.Value, LocationId = locationId, TypeId = typeId, SequenceId = sequenceId, AuditDate = DateTime.Now });
            }
            MainActivity.LoadFragment(new SurveyFragment(survey));
        }
    }
}
