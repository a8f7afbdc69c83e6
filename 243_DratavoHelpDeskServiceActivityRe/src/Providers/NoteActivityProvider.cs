/*
 * Handles note activities on top of the generic activity-type base class. When an update message
 * is built, it starts from the base content and, if the note text differs, adds the attribute name
 * and the old and new text. Conversion between the note model and the note data record is handed
 * to those classes' own ToModel and ToData methods.
 */
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using System;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class NoteActivityProvider : ActivityTypeProvider<NoteActivityModel, NoteActivityData>
    {
        public NoteActivityProvider(IActivityDataProvider activityDataProvider, IActivityTypeDataProvider activityTypeDataProvider)
            : base(activityDataProvider, activityTypeDataProvider)
        {
        }

        public override OperationMessageContent<object> GetUpdateMessageContent(ActivityModel oldActivity, ActivityModel newActivity, string updateUser)
        {
            Log.TraceBegin();

            // The base content is built before the type checks. A null argument fails the "as"
            // cast, so it throws the same ArgumentException as a non-note activity.
            OperationMessageContent<object> content = base.GetUpdateMessageContent(oldActivity, newActivity, updateUser);

            NoteActivityModel oldNote = oldActivity as NoteActivityModel;
            NoteActivityModel newNote = newActivity as NoteActivityModel;
            if (oldNote == null)
            {
                throw new ArgumentException("oldActivity must be a NoteActivityModel");
            }
            if (newNote == null)
            {
                throw new ArgumentException("newActivity must be a NoteActivityModel");
            }

            //note text was changed, meaning we enhance message content.
            if (oldNote.NoteText != newNote.NoteText)
            {
                // Inequality here is ordinal string comparison, so null versus "" or a change of
                // case counts as a change. When the text is equal, the base content is returned
                // untouched.
                content.ElementAttribute = "NoteText";
                content.OldValue = oldNote.NoteText;
                content.NewValue = newNote.NoteText;
            }

            Log.TraceEnd();

            return content;
        }

        protected override NoteActivityModel ToModel(ActivityModel generalActivity, NoteActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override NoteActivityData ToData(NoteActivityModel model)
        {
            return model.ToData();
        }

        /// <summary>
        /// One logger is shared by all instances of this provider.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(NoteActivityProvider));
    }
}
