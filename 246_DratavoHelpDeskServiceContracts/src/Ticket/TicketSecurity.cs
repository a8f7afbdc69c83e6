using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Contracts.Properties;

namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    /// <summary>
    /// Validates permissions for <see cref="TicketModel" /> operations.
    /// </summary>
    public class TicketSecurity : BaseSecurity, ISecurity<TicketModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TicketSecurity" /> class.
        /// </summary>
        /// <param name="principal">The principal.</param>
        public TicketSecurity(System.Security.Claims.ClaimsPrincipal principal) : base(principal)
        {
        }

        /// <summary>
        /// Determines whether the user can view the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        ///   <c>true</c> if the user can view; otherwise, <c>false</c>.
        /// </returns>
        public bool CanView(TicketModel entity)
        {
            // Anyone with the ViewAnyTicket feature sees every ticket; otherwise the creator
            // always sees it, and the reporter only once it has left draft state, so a reporter
            // cannot see a ticket still being written.
            return HasFeatureClaim("ViewAnyTicket") || IsOwnTicket(entity) || (IsTicketReporter(entity) && !IsDraftTicket(entity));
        }
        
        /// <summary>
        /// Ensures that the user can view the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.Security.SecurityException">If the user can't view the entity.</exception>
        public void EnsureCanView(TicketModel entity)
        {
            if (!CanView(entity))
            {
                throw CreateSecurityException(Resources.Error_CannotViewTicket, entity);
            }
        }

        /// <summary>
        /// Applies the view filter to the specified entities.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns></returns>
        public IEnumerable<TicketModel> ApplyViewFilter(IEnumerable<TicketModel> entities)
        {
            return entities.Where(CanView);
        }

        /// <summary>
        /// Applies the view filter to the specified entities.
        /// </summary>
        /// <typeparam name="TC">The type of the entities to apply the view filter on.</typeparam>
        /// <param name="entities">The entities.</param>
        /// <param name="objectExpression">The object expression.</param>
        /// <param name="createdByExpression">The created-by expression.</param>
        /// <returns></returns>
        public IEnumerable<TC> ApplyViewFilter<TC>(IEnumerable<TC> entities, ParameterExpression objectExpression, Expression createdByExpression)
        {
            // This overload matches only the creator, compared case-insensitively with the
            // identity name; it does not apply the reporter rule that CanView uses.
            if (!HasFeatureClaim("ViewAnyTicket"))
            {
                var principal = Expression.Constant(Principal.Identity.Name);
                var comparisonType = Expression.Constant(StringComparison.OrdinalIgnoreCase);
                // Builds string.Equals(createdBy, name, OrdinalIgnoreCase) so the caller decides
                // through createdByExpression which member holds the creator.
                var compareCall = Expression.Call(typeof(string).GetMethod("Equals", new[] { typeof(string), typeof(string), typeof(StringComparison) }), createdByExpression, principal, comparisonType);
                // objectExpression must be the parameter that createdByExpression refers to, or
                // Compile fails.
                var delegateObj = Expression.Lambda<Func<TC, bool>>(compareCall, objectExpression);
                entities = entities.Where(delegateObj.Compile());
            }

            return entities;
        }

        /// <summary>
        /// Determines whether the user can edit the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        ///   <c>true</c> if the user can edit; otherwise, <c>false</c>.
        /// </returns>
        public bool CanEdit(TicketModel entity)
        {
            // Without EditAnyTicket, only the creator may edit, and only while the ticket is a
            // draft and the user still holds CreateTicket; after submission the creator loses edit
            // rights.
            return HasFeatureClaim("EditAnyTicket") || (IsOwnTicket(entity) && IsDraftTicket(entity) && HasFeatureClaim("CreateTicket"));
        }
        
        /// <summary>
        /// Ensures that the user can edit the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.Security.SecurityException">If the user can't edit the entity.</exception>
        public void EnsureCanEdit(TicketModel entity)
        {
            if (!CanEdit(entity))
            {
                throw CreateSecurityException(Resources.Error_CannotEditTicket, entity);
            }
        }
        
        /// <summary>
        /// Determines whether the user can create an entity.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the user can create the entity; otherwise, <c>false</c>.
        /// </returns>
        public bool CanCreate()
        {
            return HasFeatureClaim("CreateTicket");
        }

        /// <summary>
        /// Ensures that the user can create an entity.
        /// </summary>
        /// <exception cref="System.Security.SecurityException">If the user can't create the entity.</exception>
        public void EnsureCanCreate()
        {
            if (!CanCreate())
            {
                throw CreateSecurityException(Resources.Error_CannotCreateTicket, null);
            }
        }

        /// <summary>
        /// Determines whether the user can delete the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        ///   <c>true</c> if the user can delete; otherwise, <c>false</c>.
        /// </returns>
        public bool CanDelete(TicketModel entity)
        {
            // Delete is gated on the Administrator role claim rather than a feature claim; the
            // non-admin branch matches the edit rule for the creator's own drafts.
            return HasRoleClaim("Administrator") || (IsOwnTicket(entity) && IsDraftTicket(entity) && HasFeatureClaim("CreateTicket"));
        }

        /// <summary>
        /// Ensures that the user can delete the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.Security.SecurityException">If the user can't delete the entity.</exception>
        public void EnsureCanDelete(TicketModel entity)
        {
            if (!CanDelete(entity))
            {
                throw CreateSecurityException(Resources.Error_CannotDeleteTicket, entity);
            }
        }

        /// <summary>
        /// Determines whether the user can contribute to the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        ///   <c>true</c> if the user can contribute; otherwise, <c>false</c>.
        /// </returns>
        public bool CanContribute(TicketModel entity)
        {
            // Contributing to a submitted ticket is open to its creator or reporter when they can
            // view it; drafts are only reachable through CanEdit.
            return CanEdit(entity) || (CanView(entity) && (IsOwnTicket(entity) || IsTicketReporter(entity)) && !IsDraftTicket(entity));
        }

        /// <summary>
        /// Ensures that the user can contribute to the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.Security.SecurityException">If the user can't contribute the entity.</exception>
        public void EnsureCanContribute(TicketModel entity)
        {
            if(!CanContribute(entity))
            {
                // Contribute failures reuse the edit error message.
                throw CreateSecurityException(Resources.Error_CannotEditTicket, entity);
            }
        }

        /// <summary>
        /// Determines whether the user can perform the specified operation.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="operation">The operation.</param>
        /// <exception cref="System.Security.SecurityException">If the user can't perform the operation.</exception>
        public void Ensure(TicketModel entity, Operation operation)
        {
            // Operations not listed here fall through without a check or exception.
            switch (operation)
            {
                case Operation.Create:
                    EnsureCanCreate();
                    break;
                case Operation.Edit:
                    EnsureCanEdit(entity);
                    break;
                case Operation.View:
                    EnsureCanView(entity);
                    break;
                case Operation.Delete:
                    EnsureCanDelete(entity);
                    break;
                case Operation.Contribute:
                    EnsureCanContribute(entity);
                    break;
            }
        }

        /// <summary>
        /// Tries to retrieve the identifier from the given entity.
        /// </summary>
        /// <param name="ticket">The ticket entity.</param>
        private static string TryGetTicketId(TicketModel ticket)
        {
            // Gives the error message a placeholder when there is no ticket or ID, as in
            // EnsureCanCreate, which passes null.
            return ticket != null && ticket.TicketId != null ? ticket.TicketId : "[null]";
        }

        /// <summary>
        /// Creates a new security exception, formatting the message with the entity ID.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="entity">The entity.</param>
        private static SecurityException CreateSecurityException(string message, TicketModel entity)
        {
            // Resource messages are expected to carry a {0} placeholder for the ticket ID.
            return new SecurityException(string.Format(CultureInfo.InvariantCulture, message, TryGetTicketId(entity)));
        }

        /// <summary>
        /// Treats a missing or blank status the same as "draft", so a ticket with no status keeps
        /// its draft restrictions.
        /// </summary>
        private static bool IsDraftTicket(TicketModel ticket)
        {
            // Dereferences the ticket without a null check, unlike IsOwnTicket.
            return string.IsNullOrWhiteSpace(ticket.Status) || string.Equals(ticket.Status, "draft", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsOwnTicket(TicketModel ticket)
        {
            // Compares the creator ID with the user-info ID taken from the current identity.
            return ticket != null && ticket.CreationUserId == Principal.Identity.GetUserInfoId();
        }
        
        private bool IsTicketReporter(TicketModel ticket)
        {
            // The reporter is matched through a "UserId" claim whose value must equal the
            // invariant-culture text of ReporterId.
            return Principal.HasClaim("UserId", ticket.ReporterId.ToString(CultureInfo.InvariantCulture));
        }
    }
}
