/*
 * Reads and writes action profile rows through the Entity Framework context handed in by the
 * caller. Add and delete call SaveChanges immediately, so any other changes pending on the same
 * context are written with them. Listing builds an optional name filter and passes it to the
 * Paginate helper along with the paging and sort arguments.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public class ActionProfileDatabaseService : IActionProfileDatabaseService
    {
        public ActionProfile AddActionProfile(ApplicationDbContext context, ActionProfileView actionProfileView)
        {
            var actionProfile = actionProfileView.ConvertToDataStructure();
            var resActionProfile = context.ActionProfiles.Add(actionProfile);
            context.SaveChanges();
            // Entity is the tracked object, which carries the database-generated key once
            // SaveChanges has run.
            return resActionProfile.Entity;
        }

        public ActionProfile FindByName(ApplicationDbContext context, string name)
        {
            return context.ActionProfiles.FirstOrDefault(actionProfile => actionProfile.Name.Equals(name));
        }

        public PaginatedItems<ActionProfile> GetActionProfiles(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            var expression = GetQueryExpression(query);
            return context.ActionProfiles.Paginate(skip, take, expression, sortProperty, sortAsc);
        }
        
        public void Delete(ApplicationDbContext context, int actionProfileId)
        {
            // Find looks up by primary key and returns null when no row has that key, which is
            // turned into a not-found error below.
            var actionProfile = context.ActionProfiles.Find(actionProfileId);
            if (actionProfile == null)
            {
                throw new EntityNotFoundException(ErrorCode.DELETE_ACTION_PROFILE_INVALID_ID, actionProfileId, $"Invalid action profile id:'{actionProfileId}'");
            }

            context.ActionProfiles.Remove(actionProfile);
            context.SaveChanges();
        }

        private Expression<Func<ActionProfile, bool>> GetQueryExpression(string query)
        {
            // A null or empty query gives a null filter rather than one that matches everything.
            // Contains is a substring match, so "pump" finds "Heat pump 2".
            return !string.IsNullOrEmpty(query) ? profile => profile.Name.Contains(query) : null;
        }
    }
}
