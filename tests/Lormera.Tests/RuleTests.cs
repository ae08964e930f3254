/*
 * Checks the rules, branches and error paths under the jobs by calling Database,
 * CurrentUserIdentity, model types and single components directly, mostly without the screens.
 * Several tests edit the server store's files or rows first to force a path such as an invalid
 * floorplan name, a missing store or a rejected upload. Run gathers the notifications raised
 * during a call so that the tests can check the reported messages and their order. Tests that need
 * a user set it in memory through SignedIn rather than through the login screen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Android.StandIn;
using Lormera.Fragments;
using Lormera.Model;
using Lormera.Model.Database;
using Lormera.Model.Identity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lormera.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests : AppTest
    {
        /// <summary>
        /// QRGUID of the job response held in the seeded server store.
        /// </summary>
        private static readonly Guid SeedJob = Guid.Parse("00000000-0000-0000-0009-000000000100");

        /// <summary>
        /// Gathers every notification raised while the action runs, in the order raised.
        /// </summary>
        private static List<string> Run(Action action)
        {
            var messages = new List<string>();
            Database.OnNotification += messages.Add;
            action();
            return messages;
        }

        /// <summary>
        /// Sets a user directly, without going through the login screen.
        /// </summary>
        private static void SignedIn() => CurrentUserIdentity.SetCurrentUser(new User { UserId = 7, DisplayName = "Field Inspector", ClientId = Client });

        private static string Store => Environment.GetEnvironmentVariable("LORMERA_SERVER_STORE");

        [Fact]
        public void Download_skips_bad_or_missing_floorplans_and_replaces_each_template_response_which_a_save_keeps_apart()
        {
            SignedIn();
            var service = new ST.LormeraServices();
            var serverResponses = service.GetNewLormeraResponses(Client);
            // After this change the server holds a response for template 102 as well, which the
            // download must add alongside the one for 101.
            serverResponses.Rows[0][1] = 102;
            service.SubmitNewLormeraResponses(Client, serverResponses);
            string maps = Path.Combine(Store, "tables", "MAPS.json");
            // The existing floorplan name is turned into a path that leaves the folder, and a
            // second map for location 2 names a file the store does not have; the download reports
            // both and still finishes.
            File.WriteAllText(maps, File.ReadAllText(maps).Replace("map_riverside_ground_floor.png", "../outside.png")
                .Replace("}]", "}, {\"LOCATION_ID\": 2, \"MAP_NUMBER\": 1, \"MAP_FILENAME\": \"missing.png\", \"MAP_TITLE\": \"Hall\", \"CLIENT_ID\": \"" + Client + "\"}]"));
            // A local response for the seeded job and template 101 without a sequence number;
            // after the download it carries sequence 100, so the downloaded response replaced it.
            Database.StoreSurvey(new Survey { JobId = SeedJob, LocationId = 1, TemplateId = 101, JobQuestionsCollection = new List<List<Question>>() }, true);

            var messages = Run(() => Database.FetchBasedata(Client));
            Assert.Contains("Skipping download as the filename is not valid...", messages);
            Assert.Contains("No data found for this floorplan", messages);
            Assert.Equal("Data synchronisation finished!", messages.Last());
            var responses = Rows<Response>("SELECT * FROM RESPONSES ORDER BY TEMPLATE_ID");
            Assert.Equal(new[] { 101, 102 }, responses.Select(r => r.TemplateId));
            Assert.All(responses, r => Assert.Equal(100, JsonConvert.DeserializeObject<Survey>(r.ResponseJSON).SequenceId));

            // Saving template 101 again leaves the template 102 response unchanged.
            Database.StoreSurvey(new Survey { JobId = SeedJob, LocationId = 1, TemplateId = 101, SequenceId = 5 });
            Assert.Equal(100, JsonConvert.DeserializeObject<Survey>(Rows<Response>("SELECT * FROM RESPONSES WHERE TEMPLATE_ID=102").Single().ResponseJSON).SequenceId);
        }

        [Fact]
        public void Download_without_a_server_store_reports_the_error_and_completes()
        {
            SignedIn();
            // With no store path the fetch reports a message containing ERROR and still raises
            // OnProcessComplete.
            Environment.SetEnvironmentVariable("LORMERA_SERVER_STORE", null);
            bool completed = false;
            Database.OnProcessComplete += () => completed = true;
            var messages = Run(() => Database.FetchBasedata(Client));
            Assert.Contains("ERROR", messages);
            Assert.True(completed);
        }

        [Fact]
        public void Upload_stops_and_leaves_rows_unsent_when_the_server_stores_fewer_than_sent()
        {
            SignedIn();
            // Location 999 is not known to the server, so the initial details upload fails and
            // both of the job's rows stay unsubmitted.
            Database.StoreSurvey(new Survey { JobId = Guid.NewGuid(), LocationId = 999, TemplateId = 101 }, true);
            var messages = Run(() => Database.UploadData(Client));
            Assert.Contains(messages, m => m.Contains("An error occurred uploading initial job details"));
            Assert.Single(Rows<InitialDetail>("SELECT * FROM INITIAL_DETAILS WHERE SUBMITTED='N'"));
            Assert.Single(Rows<Response>("SELECT * FROM RESPONSES WHERE SUBMITTED='N'"));
        }

        [Fact]
        public void Sequence_numbers_that_are_not_numeric_do_not_exist()
        {
            Database.StoreSurveySequenceRecord(new SurveySequenceRecord { QRGuid = Guid.NewGuid(), LocationId = 1, TypeId = 1, SequenceId = 3, AuditDate = DateTime.Now });
            // "3a" is not numeric, so it counts as missing even though sequence 3 was just stored.
            Assert.False(Database.SequenceIdExists("3a", 1, 1));
        }

        [Fact]
        public void Clones_leave_out_questions_excluded_from_repeats_only_for_a_repeat_and_those_move_to_the_end()
        {
            var questions = new List<Question>
            {
                new Question { QuestionTitle = "a" },
                new Question { QuestionTitle = "b", ExcludeFromRepeats = true },
                new Question { QuestionTitle = "c" },
            };
            // An initial clone keeps all three questions; a repeat clone with 1 as the second
            // argument returns only c, leaving b out.
            Assert.Equal(new[] { "a", "b", "c" }, Database.CloneQuestions(questions, 0, QuestionCloneType.InitialClone, null).Select(q => q.QuestionTitle));
            Assert.Equal(new[] { "c" }, Database.CloneQuestions(questions, 1, QuestionCloneType.RepeatClone, "x").Select(q => q.QuestionTitle));

            var survey = new Survey { JobQuestionsCollection = new List<List<Question>> { questions, new List<Question> { questions[0], questions[1] } } };
            // For set 0 only the excluded question b is returned; set 2 does not exist and gives
            // an empty list.
            Assert.Equal(new[] { "b" }, Database.GetQuestionsToMoveToEnd(survey, 0).Select(q => q.QuestionTitle));
            Assert.Empty(Database.GetQuestionsToMoveToEnd(survey, 2));
        }

        [Fact]
        public void A_template_whose_stage_is_unknown_is_named_not_found()
        {
            // Inserts a template whose stage has no matching stage type.
            using (var db = new SQLite.SQLiteConnection(Database.Path))
                db.Execute("INSERT INTO SURVEY_TEMPLATES VALUES (?,?,?,?,?)", 5, 99, 1, "{}", "Orphan");
            Assert.Equal("Not found", Database.StageTypeNameForTemplate(5, 1).StageTypeName);
        }

        [Fact]
        public void A_location_complies_only_on_the_day_of_its_entry()
        {
            SignedIn();
            // An entry dated yesterday does not comply today, and a location without any entry
            // does not comply either.
            CurrentUserIdentity.AddOrUpdateComplianceEntry(new ComplianceEntry { LocationId = 2, ComplianceDate = DateTime.Now.AddDays(-1) });
            Assert.False(CurrentUserIdentity.LocationCompliesToday(2));
            Assert.False(CurrentUserIdentity.LocationCompliesToday(3));
        }

        [Fact]
        public void A_predefined_answer_read_back_from_json_still_holds_one_response()
        {
            var component = new Model.QuestionComponent { Answer = new PredefinedAnswer() };
            component.Answer.AddResponse("Dry", Guid.NewGuid());
            var read = JsonConvert.DeserializeObject<Model.QuestionComponent>(JsonConvert.SerializeObject(component));
            // After a JSON round trip, adding a response still replaces the old one instead of
            // adding a second.
            read.Answer.AddResponse("Wet", Guid.NewGuid());
            Assert.Equal("Wet", read.Answer.Responses.Single().value);
            read.Answer.RemoveResponse(Guid.Empty);
            Assert.Empty(read.Answer.Responses);
        }

        [Fact]
        public void A_predefined_list_selects_by_option_position_and_clears_an_answer_whose_option_is_gone()
        {
            Start();
            var component = new Model.QuestionComponent { Options = new List<Option> { new Option { Value = "Wet", ComponentAnswerId = Guid.NewGuid() }, new Option { Value = "Dry", ComponentAnswerId = Guid.NewGuid() } }, Answer = new PredefinedAnswer() };
            // An answer whose value matches no option leaves the component incomplete until an
            // option is selected by position.
            component.Answer.AddResponse("Gone", Guid.NewGuid());
            var predefined = new Components.PredefinedComponent(Device.Current, component);
            Assert.False(predefined.IsComplete);
            predefined.SetSelectedIndex(0);
            Assert.Equal(0, predefined.SelectedIndex);
            Assert.Equal("Wet", component.Answer.Responses.Single().value);
        }

        [Fact]
        public void Back_returns_across_repeat_sets_at_the_same_index()
        {
            SignedIn();
            // Two repeat sets, each holding one question numbered 1, so the screen text tells the
            // sets apart.
            Question Single(string title) => new Question { QuestionTitle = title, QuestionDisplayNumber = "1", QuestionComponents = new List<Model.QuestionComponent>() };
            var survey = new Survey { JobId = Guid.NewGuid(), LocationId = 1, CurrentRepeatNumber = 0, JobQuestionsCollection = new List<List<Question>> { new List<Question> { Single("first") }, new List<Question> { Single("second") } } };
            Database.StoreSurvey(survey, true);
            Start();
            ((MainActivity)Device.Current).LoadFragment(new SurveyFragment(survey));
            // Next moves from the first set to the second, and back returns to the first set at
            // the same index.
            Tap("next_button");
            Assert.Equal("1: second", Text("question_text"));
            Tap("back_button");
            Assert.Equal("1: first", Text("question_text"));
        }
    }
}
