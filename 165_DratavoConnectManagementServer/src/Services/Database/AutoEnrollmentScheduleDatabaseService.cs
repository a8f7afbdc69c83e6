/*
 * Creates, reads, updates and deletes auto enrollment schedules, each tied to an enrollment rule
 * by EnrollmentRuleId, using the ApplicationDbContext passed into each call. Each write method
 * saves at once with SaveChanges. Lookups by rule id and by schedule id throw
 * EntityNotFoundException when no row matches. Search parameters are kept as JSON text serialized
 * with the shared default options.
 */
using System.Text.Json;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <inheritdoc />
public class AutoEnrollmentScheduleDatabaseService : IAutoEnrollmentScheduleDatabaseService
{
    /// <inheritdoc />
    public AutoEnrollmentSchedule AddAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId,
        InputEnrollmentRuleView inputEnrollmentRuleView)
    {
        // Zero passes this check; only negative frequencies are rejected.
        if (inputEnrollmentRuleView.SearchFrequency < 0)
        {
            throw new InvalidArgumentException(ErrorCode.AutoEnrollmentInvalidFrequency, "Frequency");
        }

        // A start time is required on creation, whereas the update by rule keeps the stored one
        // when none is given.
        if (inputEnrollmentRuleView.SearchStartDateTime == null)
        {
            throw new InvalidArgumentException(ErrorCode.AutoEnrollmentInvalidStartDateTime, nameof(InputEnrollmentRuleView.SearchStartDateTime));
        }

        // A new schedule starts with HasRun false, and when SearchParameters is null the JSON
        // column is left null instead of being serialized.
        AutoEnrollmentSchedule inputAutoEnrollmentSchedule = new()
        {
            EnrollmentRuleId = enrollmentRuleId,
            FrequencyInMinutes = inputEnrollmentRuleView.SearchFrequency,
            StartDateTime = inputEnrollmentRuleView.SearchStartDateTime.Value,
            IsDisabled = inputEnrollmentRuleView.SearchIsDisabled,
            HasRun = false,
            SearchParametersJson = inputEnrollmentRuleView.SearchParameters != null
            ? JsonSerializer.Serialize(inputEnrollmentRuleView.SearchParameters, JsonSerializerUtilities.DefaultOptions) : null,
        };

        AutoEnrollmentSchedule createdSchedule = context.AutoEnrollmentSchedules.Add(inputAutoEnrollmentSchedule).Entity;
        context.SaveChanges();
        return createdSchedule;
    }

    /// <inheritdoc />
    public void DeleteAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId)
    {
        // Removes every schedule linked to the rule, which may be none; the following SaveChanges
        // also persists any other pending changes tracked by the context.
        context.DeleteWhere<AutoEnrollmentSchedule>(x => x.EnrollmentRuleId == enrollmentRuleId);
        context.SaveChanges();
    }

    /// <inheritdoc />
    public AutoEnrollmentSchedule GetAutoEnrollmentSchedule(ApplicationDbContext context, int enrollmentRuleId)
    {
        // If several schedules share the rule id, only the first match is returned.
        AutoEnrollmentSchedule? existingSchedule = context.AutoEnrollmentSchedules
            .FirstOrDefault(schedule => schedule.EnrollmentRuleId == enrollmentRuleId);
        if (existingSchedule == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundAutoEnrollmentRule,
                $"Could not find auto enrollment schedule because no associated enrollment rule exists with id {enrollmentRuleId}");
        }

        return existingSchedule;
    }

    /// <inheritdoc />
    public List<AutoEnrollmentSchedule> GetAllAutoEnrollmentSchedules(ApplicationDbContext context)
    {
        return context.AutoEnrollmentSchedules.ToList();
    }

    /// <inheritdoc />
    public void UpdateAutoEnrollmentScheduleUsingEnrollmentRule(ApplicationDbContext context, int ruleId,
        InputEnrollmentRuleView inputRuleInputEnrollmentRuleView)
    {
        // The lookup is by rule id, not by schedule id as in UpdateAutoEnrollmentSchedule.
        AutoEnrollmentSchedule? schedule = context.AutoEnrollmentSchedules.FirstOrDefault(schedule => schedule.EnrollmentRuleId == ruleId);

        if (schedule == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundAutoEnrollmentRule,
                $"Could not find auto enrollment schedule because no associated enrollment rule exists with id {ruleId}");
        }

        schedule.FrequencyInMinutes = inputRuleInputEnrollmentRuleView.SearchFrequency;
        // A null start time keeps the stored one, while null search parameters below clear the
        // stored JSON; HasRun is left untouched.
        if (inputRuleInputEnrollmentRuleView.SearchStartDateTime != null)
        {
            schedule.StartDateTime = inputRuleInputEnrollmentRuleView.SearchStartDateTime.Value;
        }

        schedule.SearchParametersJson = inputRuleInputEnrollmentRuleView.SearchParameters != null
            ? JsonSerializer.Serialize(inputRuleInputEnrollmentRuleView.SearchParameters, JsonSerializerUtilities.DefaultOptions) : null;
        schedule.IsDisabled = inputRuleInputEnrollmentRuleView.SearchIsDisabled;
        context.SaveChanges();
    }

    /// <inheritdoc />
    public void UpdateAutoEnrollmentSchedule(ApplicationDbContext context, int id, AutoEnrollmentSchedule inputAutoEnrollmentSchedule)
    {
        // Find looks up by primary key and can return an entity the context already tracks without
        // running a query.
        AutoEnrollmentSchedule? autoEnrollmentSchedule = context.AutoEnrollmentSchedules.Find(id);

        if (autoEnrollmentSchedule == null)
        {
            throw new EntityNotFoundException(ErrorCode.EntityNotFoundAutoEnrollmentSchedule, $"Could not find auto enrollment schedule with id {id}");
        }

        // Only these four fields are copied; EnrollmentRuleId and SearchParametersJson stay as
        // stored, and HasRun comes from the input, so this path can both mark and reset a run.
        autoEnrollmentSchedule.FrequencyInMinutes = inputAutoEnrollmentSchedule.FrequencyInMinutes;
        autoEnrollmentSchedule.StartDateTime = inputAutoEnrollmentSchedule.StartDateTime;
        autoEnrollmentSchedule.IsDisabled = inputAutoEnrollmentSchedule.IsDisabled;
        autoEnrollmentSchedule.HasRun = inputAutoEnrollmentSchedule.HasRun;
        context.SaveChanges();
    }
}
