// Stand-in for the app's survey data web service (Lormera.ST), which is not available here: it
// answers with the server store's rows for a client, as DataTables whose columns are in the
// order of the app's local tables, and stores what the app uploads (see ServerStore).
using Lormera.Services.StandIn;
using System;
using System.Data;

namespace Lormera.ST
{
    public class LormeraServices
    {
        /// <summary>Milliseconds; kept for the callers, nothing here waits on a network.</summary>
        public int Timeout { get; set; } = 100000;

        // LOCATION_ID, LOCATION_NAME, STAGE_TYPE_ID
        public DataTable GetLormera2Locations(Guid clientId) => ServerStore.ForClient("LOCATIONS", clientId, 3);

        // LOCATION_ID, MAP_NUMBER, MAP_FILENAME, MAP_TITLE
        public DataTable GetLormera2Maps(Guid clientId) => ServerStore.ForClient("MAPS", clientId, 4);

        // USER_ID, DISPLAY_NAME, PROFILE_FILENAME (may be DBNull)
        public DataTable GetLormera2Users(Guid clientId) => ServerStore.ForClient("USERS", clientId, 3);

        // TEMPLATE_ID, STAGE_TYPE_ID, LOCATION_ID, TEMPLATE (survey JSON), TEMPLATE_NAME
        public DataTable GetLormera2Templates(Guid clientId) => ServerStore.ForClient("SURVEY_TEMPLATES", clientId, 5);

        // STAGE_TYPE_ID, STAGE_TYPE_NAME, TYPE_ID
        public DataTable GetLormera2SurveyStages(Guid clientId) => ServerStore.ForClient("SURVEY_STAGE", clientId, 3);

        // QRGUID, LOCATION_ID, TYPE_ID, SEQUENCE_ID, AUDIT_DATE
        public DataTable GetSequenceRecords(Guid clientId) => ServerStore.ForClient("SURVEY_SEQUENCE_RECORD", clientId, 5);

        // QRGUID, TEMPLATE_ID, RESPONSE (survey JSON), AUDIT_USER_ID, AUDIT_DATE
        public DataTable GetNewLormeraResponses(Guid clientId) => ServerStore.ForClient("RESPONSES", clientId, 5);

        // QRGuid, LocationId, Field1, Field2, Field3, QRCode; keyed by QRGuid
        public int SubmitNewLormeraInitialJobDetails(Guid clientId, DataTable details) => ServerStore.Submit("INITIAL_DETAILS", clientId, details, 1);

        // QRGuid, TemplateId, Response, UserId, AuditDate; keyed by QRGuid and TemplateId
        public int SubmitNewLormeraResponses(Guid clientId, DataTable responses) => ServerStore.Submit("RESPONSES", clientId, responses, 2);

        // UserId, LocationId, AuditDate; every entry is kept
        public int SubmitNewLormeraComplianceDetails(Guid clientId, DataTable compliance) => ServerStore.Submit("COMPLIANCE_LOG", clientId, compliance, 0);

        // QRGuid, LocationId, TypeId, SequenceId, AuditDate; keyed by QRGuid
        public int SubmitNewLormeraSurveySequenceRecords(Guid clientId, DataTable records) => ServerStore.Submit("SURVEY_SEQUENCE_RECORD", clientId, records, 1);
    }
}
