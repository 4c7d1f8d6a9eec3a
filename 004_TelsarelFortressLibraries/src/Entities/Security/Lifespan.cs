using System;
using Telsarel.Libraries.Settings;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Encapsulates rules about how long a resource may be alive.
	/// </summary>
	[DataContract]
	public class Lifespan
	{
		/// <summary>
		/// The key of the setting that caps how many days a lifespan may run. When the setting is
		/// not found, EphemeralUserLifeSpanMaxDaysDefault (10 days) is used.
		/// </summary>
		public const string EphemeralUserLifeSpanMaxDaysKey = "EphemeralUserLifeSpanMaxDays";
		public const int EphemeralUserLifeSpanMaxDaysDefault = 10;

		#region Properties

		/// <summary>
		/// Determines what type of lifespan rules to apply to an object.
		/// </summary>
		[DataMember]
		public LifespanType LifeSpanType { get; set; }

		/// <summary>
		/// The date that the window for token usage opens.
		/// </summary>
		[DataMember]
		public DateTime? StartDate { get; set; }

		/// <summary>
		/// The date that the token is no longer valid.
		/// </summary>
		[DataMember]
		public DateTime? EndDate { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Determines if the object has rules that are still active.
		/// </summary>
		/// <returns></returns>
		public bool IsAlive()
		{
			// Validate runs first, so an invalid lifespan throws ArgumentException here instead of
			// returning false.
			Validate();

			switch (this.LifeSpanType)
			{
				case LifespanType.Expiration:

					// Both ends are inclusive, so a lifespan is still alive at the exact instant
					// of EndDate. The dates are compared with DateTime.UtcNow, so they must be
					// stored in UTC.
					if (this.EndDate >= DateTime.UtcNow)
					{
						return true;
					}

					break;
				case LifespanType.Window:

					if (this.StartDate <= DateTime.UtcNow
						&& this.EndDate >= DateTime.UtcNow)
					{
						return true;
					}

					break;
				case LifespanType.SingleUse:
					// A single-use lifespan is always alive here. Nothing in this class tracks
					// whether it has already been used.
					return true;
				default:
					return false;
			}

			return false;
		}

		/// <summary>
		/// Determines if the Lifespan Object has valid properties
		/// </summary>
		public void Validate()
		{
			if (this.LifeSpanType == LifespanType.Undefined)
			{
				throw new ArgumentException("A valid lifespan type must be specified.");
			}

			// This re-reads the setting on every call. Because IsAlive calls Validate, every
			// IsAlive call reads it too.
			int maxDays = SettingsHelper.GetIntegerSetting(EphemeralUserLifeSpanMaxDaysKey, EphemeralUserLifeSpanMaxDaysDefault);

			switch (LifeSpanType)
			{
				case LifespanType.Expiration:

					if (!EndDate.HasValue || EndDate == default(DateTime))
					{
						throw new ArgumentException(string.Format("A lifespan type of: {0} was provided, but an end date was not provided.", LifeSpanType));
					}

					// The cap is measured from now. With the 10-day default, an end date 9 days
					// out passes and one 10 days out fails. Because of this, an already stored
					// expiration can become invalid if the setting is later lowered.
					if (EndDate >= DateTime.UtcNow.AddDays(maxDays))
					{
						throw new ArgumentException(string.Format("A lifespan type of: {0} was provided, and the end date was provided, but it is longer than {1} days in the future. This is not allowed.", LifeSpanType, maxDays));
					}

					break;
				case LifespanType.Window:
					{
						if (!StartDate.HasValue || StartDate == default(DateTime))
						{
							throw new ArgumentException(string.Format("A lifespan type of: {0} was provided, but a start date was not provided.", LifeSpanType));
						}

						if (!EndDate.HasValue || EndDate == default(DateTime) || EndDate <= StartDate)
						{
							throw new ArgumentException(string.Format("A lifespan type of: {0} was provided, but an end date was not provided or is before the start date.", LifeSpanType));
						}

						// The cap is measured from StartDate, not from now. For example, start =
						// day 0 and end = day 10.5 gives 10.5 days, which exceeds the 10-day
						// default and throws; exactly 10.0 days is allowed.
						if ((EndDate - StartDate)?.TotalDays > maxDays)
						{
							throw new ArgumentException(string.Format("A lifespan type of: {0} was provided, and both the start and end dates were provided, but the end date is more than {1} days ahead of the start date. This is not allowed.", LifeSpanType, maxDays));
						}
					}
					break;
				case LifespanType.SingleUse:
					break;
				default:
					throw new ArgumentException("A valid lifespan type must be specified.");
			}
		}

		#endregion Methods
	}
}
