using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Interface for AutoEnrollmentScheduleDatabaseService.
    /// </summary>
    public interface IAutoEnrollmentScheduleDatabaseService
    {
        /// <summary>
        /// Add an autoenrollment schedule.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="enrollmentRuleId">ID of the enrollment rule</param>
        /// <param name="inputEnrollmentRuleView">The enrollment rule</param>
        AutoEnrollmentSchedule AddAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId, InputEnrollmentRuleView inputEnrollmentRuleView);

        /// <summary>
        /// Delete an autoenrollment schedule.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="enrollmentRuleId">ID of the enrollment rule</param>
        void DeleteAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId);

        /// <summary>
        /// Update an AutoEnrollment schedule entry
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="id">AutoEnrollment schedule entry id</param>
        /// <param name="inputAutoEnrollmentSchedule">AutoEnrollment schedule</param>
        void UpdateAutoEnrollmentSchedule(ApplicationDbContext context, int id, AutoEnrollmentSchedule inputAutoEnrollmentSchedule);

        /// <summary>
        /// Get an autoenrollment schedule.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="enrollmentRuleId">ID of the enrollment rule</param>
        AutoEnrollmentSchedule GetAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId);

        /// <summary>
        /// Gets all autoenrollment schedules .
        /// </summary>
        /// <param name="context">The database context</param>
        List<AutoEnrollmentSchedule> GetAllAutoEnrollmentSchedules(ApplicationDbContext context);

        /// <summary>
        /// Update AutoEnrollment schedule with InputEnrollmentRuleView provided
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="ruleId">Rule Id</param>
        /// <param name="inputRuleInputEnrollmentRuleView">Input Rule InputEnrollmentRuleView</param>
        void UpdateAutoEnrollmentScheduleUsingEnrollmentRule(ApplicationDbContext context, int ruleId, InputEnrollmentRuleView inputRuleInputEnrollmentRuleView );
    }
}
