using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Service for managing <see cref="AutoEnrollmentSchedule"/> entities in the database.
/// </summary>
public interface IAutoEnrollmentScheduleDatabaseService
{
    /// <summary>
    /// Add a new <see cref="AutoEnrollmentSchedule"/> to aspect to the Db based on an <see cref="InputEnrollmentRuleView"/>.
    /// </summary>
    AutoEnrollmentSchedule AddAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId, InputEnrollmentRuleView inputEnrollmentRuleView);

    /// <summary>
    /// Deletes a single <see cref="AutoEnrollmentSchedule"/> from the Db.
    /// </summary>
    void DeleteAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId);

    /// <summary>
    /// Gets a unique <see cref="AutoEnrollmentSchedule"/> from the Db based on an <see cref="AutoEnrollmentSchedule"/> Id.
    /// </summary>
    AutoEnrollmentSchedule GetAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId);

    /// <summary>
    /// Gets all <see cref="AutoEnrollmentSchedule"/> objects present in the database.
    /// </summary>
    List<AutoEnrollmentSchedule> GetAllAutoEnrollmentSchedules(ApplicationDbContext context);

    /// <summary>
    /// Updates an <see cref="AutoEnrollmentSchedule"/> in aspect in the Db based on an <see cref="InputEnrollmentRuleView"/> associated to an <see cref="EnrollmentRule"/>.
    /// </summary>
    void UpdateAutoEnrollmentScheduleUsingEnrollmentRule(ApplicationDbContext context, int ruleId, InputEnrollmentRuleView inputRuleInputEnrollmentRuleView);

    /// <summary>
    /// Updates an <see cref="AutoEnrollmentSchedule"/> in the Db directly.
    /// </summary>
    void UpdateAutoEnrollmentSchedule(ApplicationDbContext context, int id, AutoEnrollmentSchedule inputAutoEnrollmentSchedule);
}
