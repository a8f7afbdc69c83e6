namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// The frequencies an auto-enrollment schedule can repeat at, in minutes (its FrequencyInMinutes).
/// </summary>
public enum TimeFrequency
{
    OneHour = 60,
    SixHours = 360,
    TwelveHours = 720,
    OneDay = 1440,
    OneWeek = 10080
}
