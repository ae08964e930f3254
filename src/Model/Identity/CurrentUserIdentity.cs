/*
 * Keeps app state as JSON files in the user's documents folder: signed-in user, selected location
 * index, per-location compliance dates and dashboard items. User and location are also cached in
 * static properties, so their files are read only when memory is empty or on explicit reload.
 * Compliance entries are re-read and rewritten on every call, keyed by location id, and dated
 * saves also go to Database.SaveComplianceRecord.
 */
using Newtonsoft.Json;
using Lormera.Model.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lormera.Model.Identity
{
    public static class CurrentUserIdentity
    {
        /// <summary>
        /// Every path is in the user's documents folder, and each file holds one JSON document that
        /// its methods rewrite whole.
        /// </summary>
        static string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "creds.json");
        static string CurrentLocationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "current_location.json");
        static string CompliancePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "compliance.json");
        static string DashboardPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "dashboard.json");
        /// <summary>
        /// Cached user, null until GetCurrentUser loads it from the file or SetCurrentUser assigns
        /// it.
        /// </summary>
        public static User CurrentUser { get; set; }
        public static int? CurrentLocationIndex { get; set; }
        public static int? CurrentLocationId { get; set; }

        /// <summary>
        /// Returns the cached user when present, otherwise loads creds.json once; with neither, it
        /// returns null.
        /// </summary>
        public static User GetCurrentUser()
        {
            if (CurrentUser != null)
                return CurrentUser;
            if (File.Exists(Path))
            {
                string readText = File.ReadAllText(Path);
                CurrentUser = JsonConvert.DeserializeObject<User>(readText);
                return CurrentUser;
            }
            return CurrentUser;
        }
        public static void SetCurrentUser(User user)
        {
            // The file is written before the cache is set, so a failed write leaves the previous
            // in-memory user in place.
            string strJsonUser = JsonConvert.SerializeObject(user);
            File.WriteAllText(Path, strJsonUser);
            CurrentUser = user;
        }
        public static void ClearCurrentLocation()
        {
            // Only the file is removed; CurrentLocationIndex and CurrentLocationId keep their
            // values until the next SetCurrentLocation or ReadCurrentLocation.
            if (File.Exists(CurrentLocationPath))
            {
                File.Delete(CurrentLocationPath);
            }
        }
        public static bool SetCurrentLocation(int? locationIndex, int? locationId)
        {
            CurrentLocationIndex = locationIndex;
            CurrentLocationId = locationId;
            // Only the index is persisted; the id is rebuilt from the location list on read.
            string strJsonLocation = JsonConvert.SerializeObject(locationIndex);
            File.WriteAllText(CurrentLocationPath, strJsonLocation);
            return true;
        }
        public static bool ReadCurrentLocation()
        {
            if (File.Exists(CurrentLocationPath))
            {
                string readText = File.ReadAllText(CurrentLocationPath);
                CurrentLocationIndex = JsonConvert.DeserializeObject<int>(readText);
                // A negative index means no location; otherwise it indexes the GetLocations list,
                // e.g. index 2 yields the third location's LocationId.
                if (CurrentLocationIndex >= 0)
                {
                    var locations = Model.Database.Database.GetLocations();
                    CurrentLocationId = locations[CurrentLocationIndex.Value].LocationId;
                }else
                {
                    CurrentLocationId = null;
                }
                
                return true;
            }
            return false;
        }

        public static List<ComplianceEntry> GetComplianceEntries()
        {
            if (!File.Exists(CompliancePath))
            {
                return new List<ComplianceEntry>();
            }

            return JsonConvert.DeserializeObject<List<ComplianceEntry>>(File.ReadAllText(CompliancePath));
        }

        public static void AddOrUpdateComplianceEntry(ComplianceEntry entry)
        {
            // Entries are kept one per LocationId, which the Single calls below rely on.
            List<ComplianceEntry> entries = GetComplianceEntries();

            if (entry.ComplianceDate != null)
            {
                // Try to add a new compliance entry if one already does not exist
                if (!entries.Any(e => e.LocationId == entry.LocationId))
                {
                    // Only the calendar date is kept, so a compliance time of 3:45 PM is stored as
                    // midnight of that day.
                    entries.Add(new ComplianceEntry() { LocationId = entry.LocationId, ComplianceDate = entry.ComplianceDate.Value.Date });
                }else // update with new compliance date
                {
                    entries.Single(e => e.LocationId == entry.LocationId).ComplianceDate = entry.ComplianceDate.Value.Date;
                }
            }else
            // No compliance date to save, delete existing record
            {
                if(entries.Any(e => e.LocationId == entry.LocationId))
                {
                    entries.Remove(entries.Single(e => e.LocationId == entry.LocationId));
                }
            }

            File.WriteAllText(CompliancePath, JsonConvert.SerializeObject(entries));

            // save to sqlite
            if(entry.ComplianceDate != null)
            {
                // Clearing a date only edits the JSON file; the database is called after the file
                // write and only for dated entries.
                Database.Database.SaveComplianceRecord(entry);
            }
        }

        public static ComplianceEntry CheckComplianceStatusOfLocation(int locationId)
        {
            List<ComplianceEntry> entries = GetComplianceEntries();

            if (!entries.Any(e => e.LocationId == locationId))
            {
                // With no entry, a placeholder with a null date is returned; it is not saved.
                return new ComplianceEntry() { LocationId = locationId, ComplianceDate = null };
            }
            else
            {
                return entries.Single(e => e.LocationId == locationId);
            }
        }

        public static bool LocationCompliesToday(int locationId)
        {
            List<ComplianceEntry> entries = GetComplianceEntries();

            if (!entries.Any(e => e.LocationId == locationId))
            {
                return false;
            }else
            {
                if(entries.Single(e => e.LocationId == locationId).ComplianceDate != null)
                {
                    // True only when the stored date equals today's local date, e.g. an entry
                    // saved yesterday gives false.
                    return entries.Single(e => e.LocationId == locationId).ComplianceDate.Value == DateTime.Now.Date;
                }else
                {
                    return false;
                }
            }
        }

        public static void SaveDashboardItems(List<DashboardItem> items)
        {
            File.WriteAllText(DashboardPath, JsonConvert.SerializeObject(items));
        }

        public static List<DashboardItem> GetDashboardItems()
        {
            if (!File.Exists(DashboardPath))
            {
                // The first call seeds the file with Upload and Download items that have no last
                // entry.
                var items = new List<DashboardItem>();
                items.Add(new DashboardItem { Name = "Upload", LastEntry = null });
                items.Add(new DashboardItem { Name = "Download", LastEntry = null });

                SaveDashboardItems(items);
            }

            // The list is always read back from the file, so callers get fresh objects rather than
            // the seeded ones.
            return JsonConvert.DeserializeObject<List<DashboardItem>>(File.ReadAllText(DashboardPath));
        }
    }

    /// <summary>
    /// Per-location compliance record stored in compliance.json, where a null date means no
    /// compliance recorded.
    /// </summary>
    public class ComplianceEntry
    {
        public int LocationId { get; set; }
        public DateTime? ComplianceDate { get; set; }
    }

    public class DashboardItem
    {
        public string Name { get; set; }
        public DateTime? LastEntry { get; set; }
    }
}
