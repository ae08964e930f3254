// Stand-in for the app's sign-in and file web service (Lormera.FS), which is not available here:
// it checks credentials against the server store's users and keeps uploaded and downloadable
// files in the store's images/ and databases/ folders (see ServerStore).
using Lormera.Services.StandIn;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lormera.FS
{
    /// <summary>What the service answers when a call carries no data of its own, e.g. a refused sign-in.</summary>
    public class ResponsePacket
    {
    }

    /// <summary>A successful sign-in.</summary>
    public class UserCredential : ResponsePacket
    {
        public int? userID { get; set; }
        public UserCredentialDetails userObject { get; set; }
    }

    public class UserCredentialDetails
    {
        public Guid? clientID { get; set; }
        public string user_name { get; set; }
    }

    public class FireServices
    {
        /// <summary>Milliseconds; kept for the callers, nothing here waits on a network.</summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>
        /// A UserCredential when the user name (case ignored) and password (exact) match a stored
        /// user, otherwise a plain ResponsePacket.
        /// </summary>
        public ResponsePacket AssignPersistentToken(string username, string password)
        {
            DataTable users = ServerStore.Load("USERS");
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
            DataRow user = users.Rows.Cast<DataRow>().FirstOrDefault(u =>
                string.Equals(u["USER_NAME"] as string, username, StringComparison.OrdinalIgnoreCase)
                && string.Equals(u["PASSWORD_SHA256"] as string, hash, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                return new ResponsePacket();
            }
            return new UserCredential
            {
                userID = (int)user["USER_ID"],
                userObject = new UserCredentialDetails
                {
                    clientID = user["CLIENT_ID"] as Guid?,
                    user_name = user["DISPLAY_NAME"] as string
                }
            };
        }

        /// <summary>The user's profile picture file name, or null when the user or picture is unknown.</summary>
        public string GetProfilePictureName(int userId)
        {
            return ServerStore.Load("USERS").Rows.Cast<DataRow>()
                .FirstOrDefault(u => (int)u["USER_ID"] == userId)?["PROFILE_FILENAME"] as string;
        }

        /// <summary>Keeps a database backup in databases/; "OK" when stored, else the reason.</summary>
        public string SubmitDatabase(string filename, byte[] data)
        {
            return ServerStore.StoreFile("databases", filename, data);
        }

        /// <summary>Keeps a photograph in images/, where GetImage finds it; "OK" when stored, else the reason.</summary>
        public string SubmitImageV2(Guid clientId, string filename, byte[] data)
        {
            return ServerStore.StoreFile("images", filename, data);
        }

        /// <summary>The stored image's bytes, or null when there is none by that name.</summary>
        public byte[] GetImage(string filename)
        {
            string path = ServerStore.FilePath("images", filename);
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
