namespace Dratavo.IoT.RuleEngine.JobScheduler.Dates
{
	/// <summary>
    /// Creates an abstraction for representing a date and time
    /// </summary>
	public interface IDateTime
	{
		/// <summary>
		/// Gets the Hour of the day
		/// </summary>
		int Hour { get;  }

		/// <summary>
		/// Gets the Minute of the hour
		/// </summary>
		int Minute { get;  }

		/// <summary>
		/// Gets the Second of the minute
		/// </summary>
		int Second { get;  }

		/// <summary>
		/// Gets the date of the month
		/// </summary>
		int DayOfMonth { get;  }

		/// <summary>
		/// Gets the month of the year
		/// </summary>
		int Month { get;  }

		/// <summary>
		/// Gets the year
		/// </summary>
		int Year { get;  }
	}
}
