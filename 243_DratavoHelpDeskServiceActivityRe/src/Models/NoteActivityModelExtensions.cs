/*
 * Maps a note activity between its database record and its REST model. The note text and the
 * private flag are copied on top of the shared fields in ToModel, and written with the id alone in
 * ToData.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class NoteActivityModelExtensions
    {
        public static NoteActivityModel ToModel(this NoteActivityData noteActivity, ActivityModel generalActivity)
        {
            if (noteActivity == null)
            {
                throw new ArgumentNullException("noteActivity");
            }

            var noteActivityModel = new NoteActivityModel();
            // generalActivity provides the shared fields and is not null-checked here.
            noteActivityModel.SetValues(generalActivity);
            noteActivityModel.NoteText = noteActivity.NoteText;
            noteActivityModel.IsPrivate = noteActivity.IsPrivate;

            return noteActivityModel;
        }

        public static NoteActivityData ToData(this NoteActivityModel noteActivity)
        {
            if (noteActivity == null)
            {
                throw new ArgumentNullException("noteActivity");
            }

            var noteActivityData = new NoteActivityData();
            // Throws InvalidOperationException when the model's id is null, so only notes that
            // already have an id convert.
            noteActivityData.ActivityId = noteActivity.ActivityId.Value;
            noteActivityData.NoteText = noteActivity.NoteText;
            noteActivityData.IsPrivate = noteActivity.IsPrivate;

            return noteActivityData;
        }
    }
}
