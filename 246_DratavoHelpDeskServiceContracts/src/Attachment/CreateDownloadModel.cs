namespace Dratavo.HelpDesk.Service.Contracts.Attachment
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The definition of a time-limited download: one attachment, or several zipped under one file name.
    /// </summary>
    [JsonConverter(typeof(CreateDownloadModelConverter))]
    public abstract class CreateDownloadModel
    {
        public string FileName { get; set; }
    }

    public class SingleFileDownloadModel : CreateDownloadModel
    {
        public string AttachmentId { get; set; }
    }

    public class MultiFileDownloadModel : CreateDownloadModel
    {
        public IEnumerable<SingleFileDownloadModel> Files { get; set; }
    }

    /// <summary>
    /// Reads a download definition as the multi-file model when it lists files, else as the single-file model.
    /// </summary>
    public class CreateDownloadModelConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(CreateDownloadModel);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            CreateDownloadModel model = json.GetValue("Files", StringComparison.OrdinalIgnoreCase) != null
                ? new MultiFileDownloadModel()
                : new SingleFileDownloadModel();
            serializer.Populate(json.CreateReader(), model);
            return model;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
