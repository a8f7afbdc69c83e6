/*
 * Converts between the stored HistoryData row, which holds its old and new values as JSON strings,
 * and the HistoricEventModel returned by the API, which holds them as parsed JObjects. GetHistory
 * uses ToModel for every stored row. ToData is the reverse mapping over the same fields.
 */
namespace Dratavo.HelpDesk.Service.History.RestApi.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Dratavo.HelpDesk.Service.Contracts.History;
    using Dratavo.HelpDesk.Service.History.Database.Interface;
    using System;

    public static class HistoricEventModelExtensions
    {
        /// <summary>
        /// JObject.Parse throws unless the stored text is a JSON object, so each row must hold an
        /// object or null, and null stays null.
        /// </summary>
        public static HistoricEventModel ToModel(this HistoryData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            return new HistoricEventModel
            {
                Id = data.Id,
                CreationDate = data.CreationDate,
                CreationUserId = data.CreationUserId,
                ElementId = data.ElementId,
                ParentId = data.ParentId,
                ElementAttribute = data.ElementAttribute,
                ElementSource = data.ElementSource,
                ElementType = data.ElementType,
                Operation = data.Operation,
                NewValue = data.NewValue == null ? null : JObject.Parse(data.NewValue),
                OldValue = data.OldValue == null ? null : JObject.Parse(data.OldValue)
            };
        }

        /// <summary>
        /// Copies the same eleven fields back. Values are serialized with default JsonConvert
        /// settings, and null values stay null.
        /// </summary>
        public static HistoryData ToData(this HistoricEventModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            return new HistoryData
            {
                Id = model.Id,
                CreationDate = model.CreationDate,
                CreationUserId = model.CreationUserId,
                ElementId = model.ElementId,
                ParentId = model.ParentId,
                ElementAttribute = model.ElementAttribute,
                ElementSource = model.ElementSource,
                ElementType = model.ElementType,
                Operation = model.Operation,
                NewValue = model.NewValue == null ? null : JsonConvert.SerializeObject(model.NewValue),
                OldValue = model.OldValue == null ? null : JsonConvert.SerializeObject(model.OldValue)
            };
        }
    }
}
