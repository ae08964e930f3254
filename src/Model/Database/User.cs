/*
 * Row of USERS with a display name and profile file name.
 */
using System;
using SQLite;

namespace Lormera.Model.Database
{
	[Table("USERS")]
	public sealed class User
	{
		[Column("USER_ID")]
		public int UserId { get; set; }
		[Column("DISPLAY_NAME")]
		public string DisplayName { get; set; }
		[Column("PROFILE_FILENAME")]
		public string ProfileFilename { get; set; }
		/// <summary>
		/// This property has no Column attribute, so sqlite-net names its column after the
		/// property.
		/// </summary>
		public Guid? ClientId { get; set; }
	}
}
