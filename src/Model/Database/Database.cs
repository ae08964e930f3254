/*
 * Keeps the app's local SQLite store of locations, maps, users, survey templates, stages, jobs,
 * responses, photographs, compliance logs and sequence records, and moves it to and from the
 * server. Initialise creates the tables. FetchBasedata backs up the database file, replaces the
 * reference tables with server data and downloads images that are not yet on the device.
 * UploadData backs up, sends the rows marked SUBMITTED='N', then marks them 'Y'. The other methods
 * each open their own short-lived connection to Path for one read or write used by the survey
 * screens. Progress goes out through static events, which both sync methods clear in their finally
 * blocks, so callers must subscribe again before each run.
 */
using Java.Util.Zip;
using Lormera.FS;
using Lormera.Model.Identity;
using Lormera.ST;
using static System.Environment;
using System.Linq;
using System;
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Newtonsoft.Json;
using Android.Graphics;
using System.Net.Http;
using Android.Util;

namespace Lormera.Model.Database
{
	/// <summary>
	/// All members are static and share the file paths below. The class holds no instance state.
	/// </summary>
	public sealed class Database
	{
		/// <summary>
		/// Images and floor plans are saved directly in the personal folder, the same folder as the
		/// database. ImageFilePath resolves names against this folder.
		/// </summary>
		public static string ImagePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		/// <summary>
		/// This field shadows System.IO.Path inside the class, which is why path helpers are
		/// written fully qualified. Every method opens this file, and the backup methods read it
		/// whole.
		/// </summary>
		public static string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NewLormera.db3");
		/// <summary>
		/// Each backup overwrites this one zip file.
		/// </summary>
		public static string ZipPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "lormera.zip");

		/// <summary>
		/// Status text for the user. Both sync methods set it to null when they finish.
		/// </summary>
		public static event Notification OnNotification;

		/// <summary>
		/// Raised once at the end of each sync run, and then cleared.
		/// </summary>
		public static event ProcessComplete OnProcessComplete;

		/// <summary>
		/// StoreSurvey raises this with the unsubmitted job count, and a successful UploadData
		/// raises it with 0.
		/// </summary>
		public static event OutstandingUploadCount OnOutstandingUploadCountChanged;

		/// <summary>
		/// Receives the running total of items uploaded during UploadData, and is cleared when
		/// UploadData ends.
		/// </summary>
		public static event OutstandingUploadCount OnUploadProgressChanged;

		/// <summary>
		/// This really should just bootstrap a blank database that has no data.
		/// On successful signin a call gets made to transplant the data the
		/// user requires (except for surveys)
		/// </summary>
		public static void Initialise()
		{
			// Every statement uses IF NOT EXISTS, so running this on each start keeps existing
			// data. Inserts elsewhere use positional VALUES with no column list, so the column
			// order here must match them.
			using (var connection = new SQLiteConnection(Path))
			{
				var createUserTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS USERS(USER_ID INT PRIMARY KEY, DISPLAY_NAME VARCHAR(100), PROFILE_FILENAME TEXT)");
				createUserTable.ExecuteNonQuery();

				var templateTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS SURVEY_TEMPLATES(TEMPLATE_ID INT PRIMARY KEY, STAGE_TYPE_ID INT, LOCATION_ID INT, TEMPLATE TEXT, TEMPLATE_NAME TEXT)");
				templateTable.ExecuteNonQuery();

				var locationTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS LOCATIONS(LOCATION_ID INT PRIMARY KEY, LOCATION_NAME VARCHAR(100), STAGE_TYPE_ID INT)");
				locationTable.ExecuteNonQuery();

				// One response row per job and template pair. The update in StoreSurvey matches on
				// both.
				var responsesTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS RESPONSES(QRGUID CHAR(36), TEMPLATE_ID INT, RESPONSE TEXT, AUDIT_USER_ID INT, AUDIT_DATE DATETIME, SUBMITTED CHAR(1), PRIMARY KEY (QRGUID, TEMPLATE_ID))");
				responsesTable.ExecuteNonQuery();

				var initialDetailsTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS INITIAL_DETAILS(QRGUID CHAR(36) PRIMARY KEY, LOCATION_ID INT, FIELD1 TEXT, FIELD2 TEXT, FIELD3 TEXT, QRCODE TEXT, SUBMITTED CHAR(1))");
				initialDetailsTable.ExecuteNonQuery();

				var mapTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS MAPS(LOCATION_ID INT, MAP_NUMBER INT, MAP_FILENAME TEXT, MAP_TITLE TEXT, PRIMARY KEY (LOCATION_ID, MAP_NUMBER))");
				mapTable.ExecuteNonQuery();

				var surveyStageTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS SURVEY_STAGE(STAGE_TYPE_ID INT PRIMARY KEY, STAGE_TYPE_NAME TEXT, TYPE_ID INT)");
				surveyStageTable.ExecuteNonQuery();

				var photoGraphsTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS PHOTOGRAPHS(QRGUID CHAR(36), IMAGE_FILENAME TEXT, SUBMITTED CHAR(1))");
				photoGraphsTable.ExecuteNonQuery();

				var complianceLogTable = connection.CreateCommand("CREATE TABLE IF NOT EXISTS COMPLIANCE_LOG(USER_ID INT, LOCATION_ID INT, AUDIT_DATE DATETIME, SUBMITTED CHAR(1))");
				complianceLogTable.ExecuteNonQuery();

				var surveySequenceRecords = connection.CreateCommand("CREATE TABLE IF NOT EXISTS SURVEY_SEQUENCE_RECORD(QRGUID CHAR(36) PRIMARY KEY, LOCATION_ID INT, TYPE_ID INT, SEQUENCE_ID INT, AUDIT_DATE DATETIME, SUBMITTED CHAR(1))");
				surveySequenceRecords.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Zips the database file into one entry named lormera.db3 at ZipPath, then sends the zip
		/// bytes. A reply other than "OK" is only reported and does not stop the caller. File or
		/// stream exceptions do propagate.
		/// </summary>
		private static void UploadDatabase(FireServices FS)
		{
			//upload local db as a backup in the event something goes wrong during the transfer
			FileStream fsOut = new FileStream(ZipPath, FileMode.Create);
			ZipOutputStream zipStream = new ZipOutputStream(fsOut);

			Java.Util.Zip.ZipEntry ze = new Java.Util.Zip.ZipEntry(@"lormera.db3");
			zipStream.PutNextEntry(ze);
			// The whole database file is read into memory and written as the single entry.
			zipStream.Write(System.IO.File.ReadAllBytes(Path));
			zipStream.CloseEntry();

			// The zip stream is closed before the file stream, and both are closed before ZipPath
			// is read back. This makes sure the archive is complete when it is sent.
			zipStream.Close();
			fsOut.Close();

			// The name comes from the display name with spaces as underscores, then day, month,
			// year, hour and minute without zero padding. For example, user "A B" at 14:07 on the
			// 5th of March gives "NewLormera-Fetch-A_B-5-3-<year>-14-7.zip".
			string filename = $"NewLormera-Fetch-{CurrentUserIdentity.CurrentUser.DisplayName.Replace(" ", "_")}-{DateTime.Now.Day}-{DateTime.Now.Month}-{DateTime.Now.Year}-{DateTime.Now.Hour}-{DateTime.Now.Minute}.zip";

			OnNotification?.Invoke($"Backing up local database...");
			// Only the exact string "OK" counts as success. Any other reply is shown to the user
			// as the error text.
			string result = FS.SubmitDatabase(filename, System.IO.File.ReadAllBytes(ZipPath));
			if (result == "OK")
			{
				OnNotification?.Invoke($"Database backed up as {filename}");
			}
			else
			{
				OnNotification?.Invoke($"ERROR OCCURRED BACKING UP DATABASE{Environment.NewLine}{result}");
			}
		}

		/// <summary>
		/// Returns true on every path, including failures. The outcome is reported only through
		/// notifications. The order is: backup, clear the reference tables, insert server rows,
		/// commit, sequence records, responses, image downloads, floor-plan downloads, and finally
		/// clearing the current location.
		/// </summary>
		public static bool FetchBasedata(Guid clientId)
		{
			try
			{
				OnNotification?.Invoke("Connecting to web server...");

				FireServices FS = new FireServices();
				// 480000 ms is eight minutes.
				FS.Timeout = 480000;  //extended timeout to new default value
				// The backup is taken before any local delete, so the server keeps the device's
				// data as it was before the sync.
				UploadDatabase(FS);

				LormeraServices service = new LormeraServices();
				service.Timeout = 480000;

				using (var db = new SQLiteConnection(Path))
				{
					// start the transaction
					db.BeginTransaction();

					OnNotification?.Invoke("Preparing database...");
					// LOCATIONS, MAPS, USERS, SURVEY_TEMPLATES and SURVEY_STAGE are replaced
					// wholesale. Jobs, photographs and compliance logs are not touched by the
					// fetch.
					var delSql = db.CreateCommand("DELETE FROM LOCATIONS");
					delSql.ExecuteNonQuery();

					delSql = db.CreateCommand("DELETE FROM MAPS");
					delSql.ExecuteNonQuery();

					delSql = db.CreateCommand("DELETE FROM USERS");
					delSql.ExecuteNonQuery();

					delSql = db.CreateCommand("DELETE FROM SURVEY_TEMPLATES");
					delSql.ExecuteNonQuery();

					delSql = db.CreateCommand("DELETE FROM SURVEY_STAGE");
					delSql.ExecuteNonQuery();

					// the ones we transmit successfully get deleted here, any that aren't, stay and can be 
					// corrected
					delSql = db.CreateCommand("DELETE FROM SURVEY_SEQUENCE_RECORD WHERE SUBMITTED='Y'");
					delSql.ExecuteNonQuery();

					OnNotification?.Invoke("Fetching survey locations...");
					// Server columns are copied by position, so each returned DataTable must list
					// its columns in the same order as the local table.
					DataTable locations = service.GetLormera2Locations(clientId);
					foreach (DataRow dr in locations.Rows)
					{
						var locationSql = db.CreateCommand("INSERT INTO LOCATIONS VALUES (?,?,?)", dr[0], dr[1], dr[2]);
						locationSql.ExecuteNonQuery();
					}

					OnNotification?.Invoke("Fetching map details...");
					DataTable maps = service.GetLormera2Maps(clientId);
					foreach (DataRow dr in maps.Rows)
					{
						var mapSql = db.CreateCommand("INSERT INTO MAPS VALUES (?,?,?,?)", dr[0], dr[1], dr[2], dr[3]);
						mapSql.ExecuteNonQuery();
					}

					OnNotification?.Invoke("Fetching user details...");
					DataTable users = service.GetLormera2Users(clientId);
					foreach (DataRow dr in users.Rows)
					{
						// A null profile filename from the server is stored as an empty string.
						var userSql = db.CreateCommand("INSERT INTO USERS VALUES (?,?,?)", dr[0], dr[1], dr[2] == DBNull.Value ? string.Empty : dr[2]);
						userSql.ExecuteNonQuery();
					}

					OnNotification?.Invoke("Fetching template details...");
					DataTable templates = service.GetLormera2Templates(clientId);
					foreach (DataRow dr in templates.Rows)
					{
						var templateSql = db.CreateCommand("INSERT INTO SURVEY_TEMPLATES VALUES (?,?,?,?,?)", dr[0], dr[1], dr[2], dr[3], dr[4]);
						templateSql.ExecuteNonQuery();
					}

					OnNotification?.Invoke("Fetching miscellaneous details...");
					DataTable surveyStages = service.GetLormera2SurveyStages(clientId);
					foreach (DataRow dr in surveyStages.Rows)
					{
						var surveyStagesSql = db.CreateCommand("INSERT INTO SURVEY_STAGE VALUES (?,?,?)", dr[0], dr[1], dr[2]);
						surveyStagesSql.ExecuteNonQuery();
					}

					// Committing here makes the reference data durable before the longer fetches
					// that follow.
					db.Commit();

					OnNotification?.Invoke("Fetching sequence records details...");
					DataTable sequenceRecords = service.GetSequenceRecords(clientId);
					foreach (DataRow dr in sequenceRecords.Rows)
					{
						// Five server columns plus 'Y'. Marking them submitted keeps UploadData
						// from sending them back, and lets the SUBMITTED='Y' delete at the start
						// of the next fetch clear them.
						var sequenceRecordSql = db.CreateCommand("INSERT INTO SURVEY_SEQUENCE_RECORD VALUES (?,?,?,?,?,?)", dr[0], dr[1], dr[2], dr[3], dr[4], "Y");
						sequenceRecordSql.ExecuteNonQuery();
					}

					db.Commit();

					OnNotification?.Invoke("Fetching previous response details...");
					DataTable responses = service.GetNewLormeraResponses(clientId);

					foreach (DataRow dr in responses.Rows)
					{
						// The local row for the job and template is deleted first, so the server's
						// copy replaces it. It is then stored as submitted ('Y').
						var templateSql = db.CreateCommand("DELETE FROM RESPONSES WHERE QRGUID=? AND TEMPLATE_ID=?", dr[0], dr[1]);
						templateSql.ExecuteNonQuery();

						templateSql = db.CreateCommand("INSERT INTO RESPONSES VALUES (?,?,?,?,?,?)", dr[0], dr[1], dr[2], dr[3], dr[4], "Y");
						templateSql.ExecuteNonQuery();
					}

					db.Commit();

					OnNotification?.Invoke("Extracting previous response image filenames... this may take a while");
					// Reads every response, including local unsubmitted ones, so their photo names
					// are also checked for a local file.
					List<string> fileNames = GetAllImageFilenames();
					OnNotification?.Invoke("Downloading images where not already present on this device... please be patient");
					// The counter is zero-based, so three names give messages "image 0 of 3",
					// "image 1 of 3" and "image 2 of 3".
					for (int i = 0; i < fileNames.Count; i++)
					{
						string imageFile = ImageFilePath(fileNames[i]);
						if (imageFile == null)
						{
							OnNotification?.Invoke($"Skipping image {i} of {fileNames.Count} as its filename is not valid...");
							continue;
						}
						if (!System.IO.File.Exists(imageFile))
						{
							OnNotification?.Invoke($"Downloading image {i} of {fileNames.Count}...");
							// Each download has its own try, so one failing image is reported and
							// the loop goes on. The floor-plan loop below has no such try, so an
							// exception there ends the whole fetch through the outer catch.
							try
							{
								var imageData = FS.GetImage(fileNames[i]);
								if (imageData != null)
								{
									System.IO.File.WriteAllBytes(imageFile, imageData);
								}
								else
								{
									OnNotification?.Invoke($"No data found for image {i} of {fileNames.Count}");
								}
							}
							catch (Exception ex)
							{
								OnNotification?.Invoke($"Error retrieving image {i} of {fileNames.Count}");
								OnNotification?.Invoke("Error is shown below; however will attempt to continue downloading images");
								OnNotification?.Invoke(ex.ToString());
							}
						}
						else
						{
							OnNotification?.Invoke($"Skipping image {i} of {fileNames.Count} as already present...");
						}
					}

					// Reads back the map rows inserted above to get each floor-plan filename.
					var sql = db.CreateCommand("SELECT * FROM MAPS");
					var floorPlans = sql.ExecuteQuery<Map>();
					OnNotification?.Invoke("Downloading floorplans...");
					// Starts at 1 and is post-incremented, so the first message reads "Floorplan 1
					// of N".
					int mapCount = 1;
					foreach (Map map in floorPlans)
					{
						OnNotification?.Invoke($"Floorplan {mapCount++} of {floorPlans.Count}...");
						string mapFile = ImageFilePath(map.MapFilename);
						if (mapFile == null)
						{
							OnNotification?.Invoke("Skipping download as the filename is not valid...");
						}
						else if (!System.IO.File.Exists(mapFile))
						{
							OnNotification?.Invoke("Downloading image...");
							byte[] imageData = FS.GetImage(map.MapFilename);
							if (imageData != null)
							{
								System.IO.File.WriteAllBytes(mapFile, imageData);
							}
							else
							{
								OnNotification?.Invoke("No data found for this floorplan");
							}
						}
						else
						{
							OnNotification?.Invoke("Skipping download as already on device...");
						}
					}
				}
				//set the default location to empty so it forces a rescan of the location qr code
				CurrentUserIdentity.ClearCurrentLocation();
				OnNotification?.Invoke("Data synchronisation finished!");
			}
			catch (Exception ex)
			{
				OnNotification?.Invoke("ERROR");
				OnNotification?.Invoke(ex.ToString());
			}
			finally
			{
				// Handlers are dropped after every run, so the screen must subscribe again before
				// the next fetch. OnProcessComplete fires once and is then cleared too.
				OnNotification = null;
				OnProcessComplete?.Invoke();
				OnProcessComplete = null;
			}
			return true;
		}

		/// <summary>
		/// Returns the full path under ImagePath, or null for a null or empty name, or for a name
		/// that resolves outside that folder. The base loses its trailing separator so that base
		/// plus one separator is the required prefix. For example, "a.jpg" gives
		/// "&lt;base&gt;/a.jpg", while "../a.jpg" or "." gives null.
		/// </summary>
		private static string ImageFilePath(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}
			string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(ImagePath) ? "." : ImagePath)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar);
			string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
			if (!fullPath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
			{
				return null;
			}
			return fullPath;
		}

		/// <summary>
		/// Inserts the record as unsubmitted ('N'). QRGUID is the primary key, so a second record
		/// with the same GUID makes the insert throw.
		/// </summary>
		public static void StoreSurveySequenceRecord(SurveySequenceRecord record)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("INSERT INTO SURVEY_SEQUENCE_RECORD VALUES (?,?,?,?,?,?)", record.QRGuid, record.LocationId, record.TypeId, record.SequenceId, record.AuditDate, "N");
				sql.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deserializes every stored response and collects each question's photograph names. The
		/// order follows responses, then question collections, then questions. Duplicate names are
		/// kept.
		/// </summary>
		public static List<string> GetAllImageFilenames()
		{
			List<string> fileNames = new List<string>();

			List<Response> responses = new List<Response>();
			using (var db = new SQLiteConnection(Path))
			{
				var sql1 = db.CreateCommand("SELECT * FROM RESPONSES");
				responses = sql1.ExecuteQuery<Response>();
			}
			foreach (var response in responses)
			{
				BaseSurveyReadOnly survey = JsonConvert.DeserializeObject<BaseSurveyReadOnly>(response.ResponseJSON);
				foreach (List<BaseQuestion> collection in survey.JobQuestionsCollection)
				{
					foreach (BaseQuestion question in collection)
					{
						// Questions with a null or empty photograph list add nothing.
						if (question.Photographs != null && question.Photographs.Any())
						{
							foreach (string prevPhotos in question.Photographs)
							{
								fileNames.Add(prevPhotos);
							}
						}
					}
				}
			}
			return fileNames;
		}

		/// <summary>
		/// Counts only jobs, meaning INITIAL_DETAILS rows not yet sent. Responses, photographs and
		/// compliance logs are counted in GetUploadItemCount.
		/// </summary>
		public static int GetUnsubmittedJobCount()
		{
			// The SQLite count comes back as long and is cast to int.
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT COUNT(1) FROM INITIAL_DETAILS WHERE SUBMITTED='N'");
				var result = (int)sql.ExecuteScalar<long>();
				return result;
			}
		}

		/// <summary>
		/// The user id comes from the signed-in user, not from the entry. The row starts
		/// unsubmitted.
		/// </summary>
		public static void SaveComplianceRecord(ComplianceEntry entry)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("INSERT INTO COMPLIANCE_LOG VALUES (?,?,?,?)", CurrentUserIdentity.CurrentUser.UserId, entry.LocationId, entry.ComplianceDate, "N");
				sql.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns an empty list when the location has no maps.
		/// </summary>
		public static List<Map> MapsForLocation(int locationId)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT * FROM MAPS WHERE LOCATION_ID=?", locationId);
				var result = sql.ExecuteQuery<Map>();
				return result;
			}
		}

		/// <summary>
		/// Runs the full map query and checks only whether it found any row.
		/// </summary>
		public static bool LocationHasMaps(int locationId)
		{
			return MapsForLocation(locationId).Any();
		}

		/// <summary>
		/// Used on repeatable tasks to create a new deep clone of the question set
		/// </summary>
		/// <param name="source"></param>
		/// <param name="startIndex"></param>
		/// <param name="cloneType"></param>
		/// <returns></returns>
		public static List<Question> CloneQuestions(List<Question> source, int startIndex, QuestionCloneType cloneType, string repeatName)
		{
			// Clones from startIndex to the end. Excluded questions are skipped only for
			// RepeatClone. For example, with five questions, startIndex 2 and question 3 excluded,
			// RepeatClone gives clones of 2 and 4, and other clone types also include 3. A
			// startIndex at or past the end gives an empty list.
			List<Question> clonedQuestion = new List<Question>();
			for (int i = startIndex; i < source.Count; i++)
			{
				if (!(source[i].ExcludeFromRepeats == true && cloneType == QuestionCloneType.RepeatClone))
				{
					clonedQuestion.Add(CloneQuestion(source[i]));
				}
			}
			return clonedQuestion;
		}


		/// <summary>
		/// Works out how many items in the database we need to upload to the server
		/// </summary>
		/// <returns></returns>
		public static int GetUploadItemCount()
		{
			// Adds up the unsubmitted rows in four tables. Sequence records are not counted. For
			// example, 2 jobs, 2 responses, 5 photos and 1 compliance entry give 10. UploadData's
			// progress total counts the same four kinds, so it ends at this figure.
			int itemCount = 0;

			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT COUNT(1) FROM INITIAL_DETAILS WHERE SUBMITTED='N'");
				itemCount += (int)sql.ExecuteScalar<long>();

				sql = db.CreateCommand("SELECT COUNT(1) FROM RESPONSES WHERE SUBMITTED='N'");
				itemCount += (int)sql.ExecuteScalar<long>();

				sql = db.CreateCommand("SELECT COUNT(1) FROM PHOTOGRAPHS WHERE SUBMITTED='N'");
				itemCount += (int)sql.ExecuteScalar<long>();

				sql = db.CreateCommand("SELECT COUNT(1) FROM COMPLIANCE_LOG WHERE SUBMITTED='N'");
				itemCount += (int)sql.ExecuteScalar<long>();
			}

			return itemCount;
		}

		/// <summary>
		/// Used on repeatable sequences to create a new deep clone of the question.
		/// NB: Does not clone answer values
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static Question CloneQuestion(Question source)
		{
			// Scalar properties are copied as they are. Components are rebuilt below.
			Question result = new Question()
			{
				ExcludeFromRepeats = source.ExcludeFromRepeats,
				NextQuestion = source.NextQuestion,
				QuestionDisplayNumber = source.QuestionDisplayNumber,
				QuestionIdPK = source.QuestionIdPK,
				QuestionTitle = source.QuestionTitle,
				RepeatComponent = source.RepeatComponent,
				RepeatSurveyPerResponse = source.RepeatSurveyPerResponse,
				RequirePhotograph = source.RequirePhotograph,
				QuestionGuidance = source.QuestionGuidance,
			};
			// Both source.QuestionComponents and each component's Options must be non-null, or the
			// loop throws. Each clone gets a new Options list holding the same option objects.
			List<QuestionComponent> components = new List<QuestionComponent>();
			foreach (QuestionComponent component in source.QuestionComponents)
			{
				components.Add(new QuestionComponent()
				{
					Answer = null,
					ComponentId = component.ComponentId,
					ComponentTitle = component.ComponentTitle,
					IsNumeric = component.IsNumeric,
					Optional = component.Optional,
					Options = component.Options.Select(o => o).ToList(),
					QuestionType = component.QuestionType,
					SequenceId = component.SequenceId
				});
			}
			result.QuestionComponents = components;
			return result;
		}

		/// <summary>
		/// Writes the survey to the database, either inserting a new job or updating the existing response
		/// </summary>
		/// <param name="survey">A fully completed survey</param>
		/// <returns>True on success, False when no survey is given</returns>
		/// <exception cref="Exception"></exception>
		public static bool StoreSurvey(Survey survey, bool InsertNotUpdate = false)
		{
			bool result = true;

			if (survey == null)
			{
				return false;
			}

			if (!survey.JobId.HasValue)
			{
				throw new Exception("Can't save a job with no JobId");
			}

			if (!survey.LocationId.HasValue)
			{
				throw new Exception("Can't save a job with no locationId");
			}
			using (var db = new SQLiteConnection(Path))
			{
				SQLiteCommand sql = null;
				// Inserting a JobId that already exists breaks the INITIAL_DETAILS primary key and
				// throws.
				if (InsertNotUpdate)
				{
					sql = db.CreateCommand("INSERT INTO INITIAL_DETAILS VALUES (?,?,?,?,?,?,?)", survey.JobId, survey.LocationId, survey.Field1, survey.Field2, string.Empty, survey.QRCode, "N");
					sql.ExecuteNonQuery();

					sql = db.CreateCommand("INSERT INTO RESPONSES VALUES (?,?,?,?,?,?)", survey.JobId, survey.TemplateId, JsonConvert.SerializeObject(survey), survey.UserId, DateTime.Now, "N");
					sql.ExecuteNonQuery();
				}
				else
				{
					sql = db.CreateCommand("UPDATE RESPONSES SET RESPONSE=?, AUDIT_DATE=?, SUBMITTED=? WHERE QRGUID=? AND TEMPLATE_ID=?", JsonConvert.SerializeObject(survey), DateTime.Now, "N", survey.JobId, survey.TemplateId);
					sql.ExecuteNonQuery();
				}
			}
			// Raised after the connection is closed. It carries only the job count, not the full
			// upload item count.
			OnOutstandingUploadCountChanged?.Invoke(GetUnsubmittedJobCount());
			return result;
		}

		/// <summary>
		/// Sorted in memory by LocationName after the query.
		/// </summary>
		public static List<Location> GetLocations()
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT * FROM LOCATIONS");
				var locations = sql.ExecuteQuery<Location>();
				return locations.OrderBy(l => l.LocationName).ToList();
			}
		}

		/// <summary>
		/// Templates come back ordered by stage type, ascending.
		/// </summary>
		public static List<SurveyTemplate> GetSurveyTemplates(int locationid)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT * FROM SURVEY_TEMPLATES WHERE LOCATION_ID=? ORDER BY STAGE_TYPE_ID ASC", locationid);
				var result = sql.ExecuteQuery<SurveyTemplate>();
				return result;
			}
		}

		/// <summary>
		/// Sends the raw database file without zipping it. The reply string is not checked here.
		/// </summary>
		public static void SubmitDatabase()
		{
			FireServices service = new FireServices();
			service.SubmitDatabase("New-Lormera.db3", System.IO.File.ReadAllBytes(Path));
		}

		/// <summary>
		/// First throws if the template is not among the location's templates, and that throw is
		/// outside the try. Inside the try, a missing stage gives a stage named "Not found", and a
		/// query error gives an empty SurveyStage.
		/// </summary>
		public static SurveyStage StageTypeNameForTemplate(int templateId, int locationId)
		{
			var template = GetSurveyTemplates(locationId).First(t => t.TemplateId == templateId);
			using (var db = new SQLiteConnection(Path))
			{
				try
				{
					var sql = db.CreateCommand("SELECT * FROM SURVEY_STAGE ");
					var result = sql.ExecuteQuery<SurveyStage>();
					if (result.Any(s => s.StageTypeId == template.StageTypeId))
					{
						return result.First(s => s.StageTypeId == template.StageTypeId);
					}
					return new SurveyStage() { StageTypeName = "Not found" };
				}
				catch (Exception)
				{
					return new SurveyStage();
				}
			}
		}

		/// <summary>
		/// The index is reset to 0 so that a survey built from the template starts at its first
		/// question.
		/// </summary>
		public static Survey GetSurveyTemplate(int templateId)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT TEMPLATE FROM SURVEY_TEMPLATES WHERE TEMPLATE_ID=?", templateId);
				var result = sql.ExecuteScalar<string>();
				var deserialised = JsonConvert.DeserializeObject<Survey>(result);
				deserialised.SelectedQuestionIndex = 0;
				return deserialised;
			}
		}

		/// <summary>
		/// GetSurveySequenceRecord throws when no record matches. A response is returned only when
		/// exactly one row shares the GUID. Zero rows, or several rows (one per template), give
		/// null.
		/// </summary>
		public static Response GetResponseForLocationAndSequenceId(int locationId, int sequenceId, int typeId)
		{
			SurveySequenceRecord record = GetSurveySequenceRecord(sequenceId, locationId, typeId);
			var qrGuid = record.QRGuid;
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT * FROM RESPONSES WHERE QRGUID=?", qrGuid);
				var Responses = sql.ExecuteQuery<Response>();
				if (Responses.Count == 1)
				{
					return Responses[0];
				}
			}
			return null;
		}


		/// <summary>
		/// PHOTOGRAPHS has no key, so adding the same name twice stores two rows.
		/// </summary>
		public static void AddPhotograph(string filename, Guid jobId)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("INSERT INTO PHOTOGRAPHS VALUES(?,?,?)", jobId, filename, "N");
				sql.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Text that is not an integer returns false without querying. Submitted and unsubmitted
		/// records both count.
		/// </summary>
		public static bool SequenceIdExists(string sequenceId, int locationId, int typeId)
		{
			if (!int.TryParse(sequenceId, out int intSequenceId))
			{
				return false;
			}

			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT * FROM SURVEY_SEQUENCE_RECORD WHERE LOCATION_ID=? AND TYPE_ID=? AND SEQUENCE_ID=?", locationId, typeId, intSequenceId);
				var Responses = sql.ExecuteQuery<SurveySequenceRecord>();
				if (Responses.Count > 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Indexing [0] throws when no row matches. When several rows match, the first is returned.
		/// </summary>
		public static SurveySequenceRecord GetSurveySequenceRecord(int sequenceId, int locationId, int typeId)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("SELECT * FROM SURVEY_SEQUENCE_RECORD WHERE LOCATION_ID=? AND TYPE_ID=? AND SEQUENCE_ID=?", locationId, typeId, sequenceId);
				var Responses = sql.ExecuteQuery<SurveySequenceRecord>();
				return Responses[0];
			}
		}

		/// <summary>
		/// Removes the row whatever its SUBMITTED state. The image file itself is left on disk.
		/// </summary>
		public static void DeletePhotograph(string filename, Guid jobId)
		{
			using (var db = new SQLiteConnection(Path))
			{
				var sql = db.CreateCommand("DELETE FROM PHOTOGRAPHS WHERE QRGUID=? AND IMAGE_FILENAME=?", jobId, filename);
				sql.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Looks only at the last question collection, from startFrom onward, and keeps the
		/// questions marked ExcludeFromRepeats. An empty collection list makes the index -1 and
		/// throws.
		/// </summary>
		public static List<Question> GetQuestionsToMoveToEnd(Survey survey, int startFrom)
		{
			List<Question> result = new List<Question>();
			int index = survey.JobQuestionsCollection.Count - 1;
			for (int i = startFrom; i < survey.JobQuestionsCollection[index].Count; i++)
			{
				if (survey.JobQuestionsCollection[index][i].ExcludeFromRepeats == true)
				{
					result.Add(survey.JobQuestionsCollection[index][i]);
				}
			}
			return result;
		}

		/// <summary>
		/// Sends jobs and responses, then compliance logs, then sequence records, then photos. A
		/// server count that differs from the rows sent throws before that step's UPDATE, so those
		/// rows stay 'N' and go again on the next run. Steps already finished stay marked 'Y'.
		/// </summary>
		public static void UploadData(Guid clientId)
		{
			int itemCount = 0;

			try
			{
				OnNotification?.Invoke("Connecting to web server...");

				FireServices FS = new FireServices();
				UploadDatabase(FS);

				// The timeout is set after the backup, so the backup call runs with the service's
				// own timeout.
				FS.Timeout = 480000; //extended timeout to new default value     

				LormeraServices service = new LormeraServices();
				service.Timeout = 480000;

				using (var db = new SQLiteConnection(Path))
				{
					// Column names, types and order make up the shape that the service call
					// receives.
					var dt = new DataTable("initial_details");
					dt.Columns.AddRange(new DataColumn[] {
					new DataColumn("QRGuid", typeof(Guid)),
					new DataColumn("LocationId", typeof(int)),
					new DataColumn("Field1"),
					new DataColumn("Field2"),
					new DataColumn("Field3"),
					new DataColumn("QRCode")
				});
					var sql = db.CreateCommand("SELECT * FROM INITIAL_DETAILS WHERE SUBMITTED='N'");
					var initialDetails = sql.ExecuteQuery<InitialDetail>();
					foreach (var initialDetail in initialDetails)
					{
						dt.LoadDataRow(new object[] { initialDetail.QRGuid, initialDetail.LocationId, initialDetail.Field1, initialDetail.Field2, initialDetail.Field3, initialDetail.QRCode }, LoadOption.OverwriteChanges);
					}
					// The service returns how many rows it saved, and the check requires that to
					// equal the rows sent.
					int savedInitialJobDetails = service.SubmitNewLormeraInitialJobDetails(clientId, dt);
					if (savedInitialJobDetails != dt.Rows.Count)
					{
						throw new Exception("An error occurred uploading initial job details");
					}
					OnNotification?.Invoke("Initial details uploaded...");
					// Adding the saved count equals adding the row count, because of the check
					// above.
					itemCount += savedInitialJobDetails;
					OnUploadProgressChanged?.Invoke(itemCount);
					dt = null;

					dt = new DataTable("responses");
					dt.Columns.AddRange(new DataColumn[]{
					new DataColumn("QRGuid",typeof(Guid)),
					new DataColumn("TemplateId",typeof(int)),
					new DataColumn("Response"),
					new DataColumn("UserId",typeof(int)),
					new DataColumn("AuditDate", typeof(DateTime))});
					sql = db.CreateCommand("SELECT * FROM RESPONSES WHERE SUBMITTED=?", "N");
					var responses = sql.ExecuteQuery<Response>();
					foreach (var response in responses)
					{
						dt.LoadDataRow(new object[] { response.QRGuid, response.TemplateId, response.ResponseJSON, response.AuditUserId, response.AuditDate }, LoadOption.OverwriteChanges);
					}
					int savedResponses = service.SubmitNewLormeraResponses(clientId, dt);
					if (savedResponses != dt.Rows.Count)
					{
						throw new Exception("An error occurred uploading response details");
					}
					OnNotification?.Invoke("Responses uploaded...");
					itemCount += responses.Count;
					OnUploadProgressChanged?.Invoke(itemCount);
					dt = null;

					// This UPDATE has no WHERE clause, so it marks every row 'Y', not only the
					// rows just read.
					sql = db.CreateCommand("UPDATE INITIAL_DETAILS SET SUBMITTED='Y'");
					sql.ExecuteNonQuery();

					sql = db.CreateCommand("UPDATE RESPONSES SET SUBMITTED='Y'");
					sql.ExecuteNonQuery();

					OnNotification?.Invoke("Updated internal records...");

					dt = new DataTable("compliance");
					dt.Columns.AddRange(new DataColumn[]{
						new DataColumn("UserId",typeof(int)),
						new DataColumn("LocationId", typeof(int)),
						new DataColumn("AuditDate", typeof(DateTime))
					});
					sql = db.CreateCommand("SELECT * FROM COMPLIANCE_LOG WHERE SUBMITTED='N'");
					var compliances = sql.ExecuteQuery<ComplianceLog>();
					foreach (var compliance in compliances)
					{
						dt.LoadDataRow(new object[] { compliance.UserId, compliance.LocationId, compliance.AuditDate }, LoadOption.OverwriteChanges);
					}
					int savedCompliances = service.SubmitNewLormeraComplianceDetails(clientId, dt);
					if (savedCompliances != dt.Rows.Count)
					{
						throw new Exception("An error occurred uploading compliance logs");
					}
					OnNotification?.Invoke("Compliance log uploaded...");
					itemCount += compliances.Count;
					OnUploadProgressChanged?.Invoke(itemCount);
					dt = null;

					sql = db.CreateCommand("UPDATE COMPLIANCE_LOG SET SUBMITTED = 'Y'");
					sql.ExecuteNonQuery();

					OnNotification?.Invoke("Updated internal records...");

					dt = new DataTable("sequenceResponses");
					dt.Columns.AddRange(new DataColumn[]{
					new DataColumn("QRGuid",typeof(Guid)),
					new DataColumn("LocationId",typeof(int)),
					new DataColumn("TypeId",typeof(int)),
					new DataColumn("SequenceId",typeof(int)),
					new DataColumn("AuditDate", typeof(DateTime))});
					sql = db.CreateCommand("SELECT * FROM SURVEY_SEQUENCE_RECORD WHERE SUBMITTED='N'");
					var surveyResponses = sql.ExecuteQuery<SurveySequenceRecord>();
					foreach (var response in surveyResponses)
					{
						dt.LoadDataRow(new object[] { response.QRGuid, response.LocationId, response.TypeId, response.SequenceId, response.AuditDate }, LoadOption.OverwriteChanges);
					}
					int savedSequenceResponses = service.SubmitNewLormeraSurveySequenceRecords(clientId, dt);
					if (savedSequenceResponses != dt.Rows.Count)
					{
						throw new Exception("An error occurred uploading sequence response data");
					}

					sql = db.CreateCommand("UPDATE SURVEY_SEQUENCE_RECORD SET SUBMITTED='Y'");
					sql.ExecuteNonQuery();
					OnNotification?.Invoke("Uploaded sequence response data");

					OnNotification?.Invoke("Uploading images...");
					sql = db.CreateCommand("SELECT * FROM PHOTOGRAPHS WHERE SUBMITTED='N'");
					var photographs = sql.ExecuteQuery<Photograph>();
					foreach (var photograph in photographs)
					{
						// Each file is read from ImagePath plus its stored name. A reply other
						// than "OK" throws with the server's text before the PHOTOGRAPHS rows are
						// marked, so every photo stays 'N' for the next run.
						string result = FS.SubmitImageV2(clientId, photograph.Filename, System.IO.File.ReadAllBytes(System.IO.Path.Combine(ImagePath, photograph.Filename)));

						if (result == "OK")
						{
							itemCount++;
							OnUploadProgressChanged?.Invoke(itemCount);
						}
						else
						{
							throw new Exception(result);
						}
					}
					OnNotification?.Invoke("Finished uploading images...");

					sql = db.CreateCommand("UPDATE PHOTOGRAPHS SET SUBMITTED='Y'");
					sql.ExecuteNonQuery();

					OnNotification?.Invoke("Updated internal records...");
					OnNotification?.Invoke("Data upload complete!");
					// Zero outstanding is reported only after every step has succeeded.
					OnOutstandingUploadCountChanged?.Invoke(0);
				}
			}
			catch (Exception ex)
			{
				// Only the exception text is reported. Returning from the catch still runs the
				// finally block.
				OnNotification?.Invoke(ex.ToString());
				return;
			}
			finally
			{
				// This also clears the progress handler, unlike FetchBasedata, which does not use
				// it.
				OnNotification = null;
				OnUploadProgressChanged = null;
				OnProcessComplete?.Invoke();
				OnProcessComplete = null;
			}
		}

		/// <summary>
		/// Receives one line of status text.
		/// </summary>
		public delegate void Notification(string notification);

		/// <summary>
		/// Receives either an outstanding count or a running upload total.
		/// </summary>
		public delegate void OutstandingUploadCount(int count);

		/// <summary>
		/// Called once when a sync run ends, whether it succeeded or failed.
		/// </summary>
		public delegate void ProcessComplete();
	}
}
