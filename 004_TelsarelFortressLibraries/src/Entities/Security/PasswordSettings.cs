using System.Collections.Generic;
using Telsarel.Libraries.Dates;
using Telsarel.Libraries.Mapping;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Models password encryption and veracity opitions
	/// </summary>
	[DataContract]
	public class PasswordSettings
	{
		#region Members

		/// <summary>
		/// Uniquely identifies a set of password settings.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The id of the business entity that these settings apply to.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }

		/// <summary>
		/// The application group in which this password settings should apply.
		/// </summary>
		[DataMember]
		public int ApplicationGroupId { get; set; }

		/// <summary>
		/// The minimum number of characters that a password must have.
		/// </summary>
		[DataMember]
		public int MinimumNumberOfCharacters { get; set; }
		/// <summary>
		/// A flag indicating whether or not the password must contain letters.
		/// </summary>
		[DataMember]
		public bool ContainsLetters { get; set; }
		/// <summary>
		/// A flag indicating whether or not the password must contain numbers.
		/// </summary>
		[DataMember]
		public bool ContainsNumbers { get; set; }
		/// <summary>
		/// A flag indicating whether or not the password must contain
		/// uppercase letters.
		/// </summary>
		[DataMember]
		public bool ContainsUppercaseLetters { get; set; }
		/// <summary>
		/// A flag indicating whether or not the password must contain
		/// lowercase letters.
		/// </summary>
		[DataMember]
		public bool ContainsLowercaseLetters { get; set; }
		/// <summary>
		/// A flag indicating whether or not the password must contain
		/// non-numeric, non-alpha-character values.
		/// </summary>
		[DataMember]
		public bool ContainsSpecialCharacters { get; set; }
		/// <summary>
		/// A flag indicating whether or not the password contain the username.
		/// </summary>
		[DataMember]
		public bool DoesNotContainUsername { get; set; }
		/// <summary>
		/// Forces the user to choose not only a new, but a different password as well
		/// </summary>
		[DataMember]
		public int EnforcePasswordHistoryForLastPasswords { get; set; }
		/// <summary>
		/// Requires the user to change the password after this amount of time has
		/// passed since the last change.
		/// </summary>
		[DataMember]
		public int PasswordExpiresAfter { get; set; }
		/// <summary>
		/// The unit that this setting is measured in (minutes, hours, days)
		/// </summary>
		[DataMember]
		public DateTimeInterval PasswordExpiresAfterInterval { get; set; }
		/// <summary>
		/// A number of failed login attempts permitted before the account gets
		/// temporarily disabled for a configured amount of time.
		/// </summary>
		[DataMember]
		public int LoginAttemptsAllowedBeforeLockout { get; set; }
		/// <summary>
		/// A flag indicating whether or not a system auto unlocks a user
		/// When a user is temporarily locked out.
		/// </summary>
		[DataMember]
		public bool UnlockAutomatically { get; set; }
		/// <summary>
		/// A number indicating how many minutes are to pass before the user is
		/// allowed to try to log in again.
		/// </summary>
		[DataMember]
		public int UnlockAutomaticallyAfter { get; set; }
		/// <summary>
		/// The unit that this setting is measured in (minutes, hours, days)
		/// </summary>
		[DataMember]
		public DateTimeInterval UnlockAutomaticallyAfterInterval { get; set; }
		/// <summary>
		/// A number, in minutes, that is allowed to pass before the user
		/// account activation email expires.
		/// </summary>
		[DataMember]
		public int ActivationEmailExpiresAfter { get; set; }
		/// <summary>
		/// The unit that this setting is measured in (minutes, hours, days)
		/// </summary>
		[DataMember]
		public DateTimeInterval ActivationEmailExpiresAfterInterval { get; set; }

		/// <summary>
		/// This is a list of instructions for the client on how to structure a password in order
		/// to meet conditions that this object defines.
		/// </summary>
		[MappingAlias(AllowedDirections = MappingDirection.FromCounterpart)]
		public List<string> ValidationInstructions
		{
			// The list is rebuilt on every read from the current flags, and the order of the
			// checks sets the display order. Zero or negative counts add no entry, and no flags at
			// all gives an empty list.
			get
			{
				List<string> instructions = new List<string>();

				if (MinimumNumberOfCharacters > 0)
				{
					// The plural "s" is added only when the count is above 1, so the text reads
					// "minimum 1 character" and "minimum 8 characters".
					instructions.Add(string.Format("minimum {0} character{1}", MinimumNumberOfCharacters, MinimumNumberOfCharacters > 1 ? "s" : ""));
				}
				if (ContainsNumbers)
				{
					instructions.Add("a number");
				}
				// "a letter" is listed when letters are required outright, or when both uppercase
				// and lowercase are required. With uppercase and lowercase both set, the list
				// therefore holds "a letter" as well as the two case-specific entries.
				if (ContainsLetters || (ContainsUppercaseLetters && ContainsLowercaseLetters))
				{
					instructions.Add("a letter");
				}
				if (ContainsUppercaseLetters)
				{
					instructions.Add("an uppercase letter");
				}
				if (ContainsLowercaseLetters)
				{
					instructions.Add("a lowercase letter");
				}
				if (ContainsSpecialCharacters)
				{
					instructions.Add("a special character (non-letter and non-numeric)");
				}
				if (DoesNotContainUsername)
				{
					instructions.Add("does not contain the username");
				}
				if (EnforcePasswordHistoryForLastPasswords > 0)
				{
					// Uses the same pluralizing rule as above: a value of 1 reads "the last 1
					// password" and a value of 3 reads "the last 3 passwords".
					instructions.Add(string.Format("cannot be the last {0} password{1} entered", EnforcePasswordHistoryForLastPasswords, EnforcePasswordHistoryForLastPasswords > 1 ? "s" : ""));
				}

				return instructions;
			}
		}

		#endregion Members
	}
}
