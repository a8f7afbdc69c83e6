using log4net;
using Microsoft.Owin;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Framework.SelfHost.Middleware;
using Dratavo.HelpDesk.Framework.SelfHost.Swagger;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Activity.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Middleware
{
    /// <summary>
    /// OWIN middleware looks for upload requests in the form of each endpoint specified by HostServiceConfig.EndPoint separated with a comma 
    /// and forwards these requests to the internal attachment service.
    /// </summary>
    public class AttachmentsServiceAdapter : ServiceAdapterMiddleware
    {
        private const string ParentActivityIdPlaceholder = "parentActivityId";

        private const string ActivityIdPlaceholder = "activityId";

        private const string FileIdPlaceholder = "fileId";

        private const string FileNamePlaceholder = "fileName";

        private const string FilesJsonPlaceholder = "filesJson";

        private static readonly ILog Log = LogManager.GetLogger(typeof(AttachmentsServiceAdapter));

        public AttachmentsServiceAdapter(OwinMiddleware next, ServiceConfigSection activityServiceConfig, Func<IRestApiConnection> getAttachmentRestApiConnection, Func<IActivityProvider> getActivityProvider, JwtAudience oauthAudience, int? tokenDurationInSeconds)
            : base(next, activityServiceConfig, getAttachmentRestApiConnection, null, true, oauthAudience, tokenDurationInSeconds, "Attachment")
        {
            // This is a factory, so a provider is obtained on each request instead of being held
            // for the life of the middleware.
            GetActivityProvider = getActivityProvider;

            // create mappings for each endpoint
            var ea = HostServiceConfig.EndPoint.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var e in ea)
            {
                Mappings.Add(new ServiceAdapterMapping(e, "attachments/config", "config", false, new string[] { HttpMethod.Get.Method }));
                // An empty destination forwards the upload to the service root, and
                // ProcessResponse then records the entry.
                Mappings.Add(new ServiceAdapterMapping(e, "attachments/upload", string.Empty, false, new string[] { HttpMethod.Post.Method }));
                Mappings.Add(new ServiceAdapterMapping(e, "{parentActivityId}/activities/attachments/config", "config", false, new string[] { HttpMethod.Get.Method }));
                Mappings.Add(new ServiceAdapterMapping(e, "{parentActivityId}/activities/attachments/upload", string.Empty, false, new string[] { HttpMethod.Post.Method }));
                Mappings.Add(new ServiceAdapterMapping(e, "{parentActivityId}/activities/{activityId}/createDownload", "createDownload", false, new string[] { HttpMethod.Post.Method }));
                // Download and thumbnail map their sub-routes, so deeper paths under them are
                // forwarded as well.
                Mappings.Add(new ServiceAdapterMapping(e, "{parentActivityId}/activities/{activityId}/download", "download", true, new string[] { HttpMethod.Get.Method, HttpMethod.Post.Method }));
                Mappings.Add(new ServiceAdapterMapping(e, "{parentActivityId}/activities/{activityId}/thumbnail", "thumbnail", true, new string[] { HttpMethod.Get.Method, HttpMethod.Post.Method }));
                // This variant has no parent in the route, so only activityId is validated.
                Mappings.Add(new ServiceAdapterMapping(e, "{activityId}/createDownload", "createDownload", false, new string[] { HttpMethod.Post.Method }));
            }
        }

        private Func<IActivityProvider> GetActivityProvider { get; set; }

        /// <summary>
        /// This method provides Swagger service adapter for mapping
        /// </summary>
        /// <param name="getAttachmentRestApiConnection">Attachment REST API connection</param>
        /// <returns>Attachment Swagger Service Adapter.</returns>
        public static SwaggerServiceAdapter GetSwaggerAdapter(Func<IRestApiConnection> getAttachmentRestApiConnection)
        {
            // The Swagger mappings are listed separately from Mappings and cover only part of
            // them: config and thumbnail do not appear here.
            var adapter = new SwaggerServiceAdapter
            {
                Name = "AttachmentsServiceAdapter",
                GetConnection = getAttachmentRestApiConnection,
                Mappings = new[]
                {
                    new SwaggerServiceAdapterMapping
                    {
                        Name = "Download",
                        SourcePath = "/{id}/activities/{activityId}/download",
                        DestinationPath = "/download",
                        MapSubRoutes = true,
                        IsInternal = true
                    },
                    new SwaggerServiceAdapterMapping
                    {
                        Name = "UploadAttachment",
                        SourcePath = "/{id}/activities/attachments/upload",
                        DestinationPath = "/",
                        DestinationResponseType = typeof(AttachmentActivityModel),
                        MapSubRoutes = false
                    },
                    new SwaggerServiceAdapterMapping
                    {
                        Name = "CreateDownload",
                        SourcePath = "/{id}/activities/{activityId}/createDownload",
                        DestinationPath = "/createDownload",
                        MapSubRoutes = false
                    },
                    new SwaggerServiceAdapterMapping
                    {
                        Name = "CreateDownload",
                        SourcePath = "/{activityId}/createDownload",
                        DestinationPath = "/createDownload",
                        MapSubRoutes = false,
                        HiddenDestinationParameters = new[]
                        {
                            "attachment"
                        }
                    }
                }
            };

            return adapter;
        }

        /// <summary>
        /// Extend the base mapping by validating the upload request matches the active user's claims
        /// </summary>
        /// <param name="context">Incoming request context.</param>
        /// <param name="requestMapping">Current mapping.</param>
        /// <param name="requestValues">Dictionary populated with mapping values that may be referenced when building new requests.</param>
        /// <returns>HttpResponseMessage to return to the client when the response is already known.</returns>
        protected override HttpResponseMessage ValidateRequest(IOwinContext context, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (requestMapping == null)
            {
                throw new ArgumentNullException("requestMapping");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            // Running the base validation first lets its response stop the request before any
            // activity lookup happens.
            var r = base.ValidateRequest(context, requestMapping, requestValues);
            if (r != null)
            {
                return r;
            }

            // validate claims
            if (!context.Authentication.User.HasClaim("Service", "Activity"))
            {
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }

            var activityProvider = GetActivityProvider();
            // Both route values are checked in turn, and each one that is present must resolve to
            // an existing activity. Route values missing from this mapping are skipped.
            foreach (var p in new[] { ActivityIdPlaceholder, ParentActivityIdPlaceholder })
            {
                string s;
                if (!requestValues.TryGetValue(p, out s))
                {
                    continue;
                }

                ActivityModel activity = null;
                int id;
                // A value that does not parse as an invariant-culture integer leaves activity null
                // and ends in 404, the same as an id that does not exist.
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    activity = activityProvider.GetActivity(id);

                    if (FeatureToggles.IsEnabled("EmailLocalAttachments"))
                    {
                        // This runs before the null check below, so it receives whatever
                        // GetActivity returned.
                        ValidateParentActivityId(context, activity);
                    }
                }

                if (activity == null)
                {
                    // signal not found when a value was provided but not found
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }

                // Only the activityId value feeds file details. The parentActivityId value is
                // checked for existence only.
                if (string.Equals(p, ActivityIdPlaceholder, StringComparison.OrdinalIgnoreCase))
                {
                    var attachment = activity as AttachmentActivityModel;
                    if (FeatureToggles.IsEnabled("RCDeviceLogs"))
                    {
                        // get child attachments
                        var fileList = new List<AttachmentActivityModel>();
                        if (attachment != null)
                        {
                            fileList.Add(attachment);
                        }
                        else
                        {
                            // get child activities recursively and filter for attachments
                            var ca = activity.RecurseChildActivities().OfType<AttachmentActivityModel>();
                            foreach (var a in ca)
                            {
                                fileList.Add(a);
                            }

                            // return 422 if there are zero attachment activities under the activity
                            if (fileList.Count == 0)
                            {
                                // An activity that is neither an attachment nor has attachments
                                // beneath it has nothing to download, so it gets a 422 instead of
                                // an empty zip.
                                return new HttpResponseMessage
                                {
                                    StatusCode = (HttpStatusCode)422,
                                    Content = new StringContent(Resources.Error_NoAttachmentToDownload)
                                };
                            }
                        }

                        // return attachments id's and filenames as requestValues.
                        if (fileList.Count == 1)
                        {
                            // populate single file values
                            requestValues.Add(FileIdPlaceholder, fileList.Single().FileId);
                            requestValues.Add(FileNamePlaceholder, fileList.Single().FileName);
                        }
                        else
                        {
                            // >1 files ==> create zip archive to return to user
                            var json = JsonConvert.SerializeObject(
                                fileList.Select(a => new SingleFileDownloadModel
                                {
                                    AttachmentId = a.FileId,
                                    FileName = a.FileName
                                }));

                            requestValues.Add(FilesJsonPlaceholder, json);
                            // The zip is named after the activity. For example, an activity named
                            // "Logs" gives "Logs.zip".
                            requestValues.Add(FileNamePlaceholder, activity.ActivityName + ".zip");
                        }
                    }
                    else
                    {
                        // reject request if it is not an attachment activity
                        if (attachment == null)
                        {
                            // With the toggle off, only a direct attachment activity can be
                            // downloaded.
                            return new HttpResponseMessage
                            {
                                StatusCode = (HttpStatusCode)422,
                                Content = new StringContent(Resources.Error_NonAttachmentActivity)
                            };
                        }

                        // download request, get file name
                        requestValues.Add(FileIdPlaceholder, attachment.FileId);
                        requestValues.Add(FileNamePlaceholder, attachment.FileName);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Modifies the outgoing request body to pass the attachment details to the internal service.
        /// </summary>
        /// <param name="context">Incoming request context.</param>
        /// <param name="outgoingRequest">Outgoing request.</param>
        /// <param name="requestMapping">Current mapping.</param>
        /// <param name="requestValues">Dictionary populated with mapping values that may be referenced when building new requests.</param>
        /// <returns>An OWIN tasking running the middleware.</returns>
        protected override Task SetRequestBody(IOwinContext context, HttpRequestMessage outgoingRequest, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (outgoingRequest == null)
            {
                throw new ArgumentNullException("outgoingRequest");
            }

            if (requestMapping == null)
            {
                throw new ArgumentNullException("requestMapping");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            // Only the createDownload routes build their own body. All other routes use the base
            // body.
            if (string.Equals(requestMapping.DestinationRoute, "createDownload", StringComparison.OrdinalIgnoreCase))
            {
                CreateDownloadModel request = null;
                if (FeatureToggles.IsEnabled("RCDeviceLogs"))
                {
                    // determine if request is for single file or multiple files
                    if (requestValues.ContainsKey(FileIdPlaceholder))
                    {
                        // single file download
                        request = new SingleFileDownloadModel
                        {
                            AttachmentId = requestValues[FileIdPlaceholder],
                            FileName = requestValues[FileNamePlaceholder]
                        };
                    }
                    else
                    {
                        // multiple file download
                        request = new MultiFileDownloadModel()
                        {
                            FileName = requestValues[FileNamePlaceholder],
                            Files = JsonConvert.DeserializeObject<IEnumerable<SingleFileDownloadModel>>(requestValues[FilesJsonPlaceholder])
                        };
                    }
                }
                else
                {
                    // With the toggle off, ValidateRequest has already rejected non-attachment
                    // activities, so both keys are present for an activity-bound route.
                    request = new SingleFileDownloadModel
                    {
                        AttachmentId = requestValues[FileIdPlaceholder],
                        FileName = requestValues[FileNamePlaceholder]
                    };
                }

                // extract file name from body, prefer the input file name as this is the most accurate
                var attachment = JsonConvert.DeserializeObject<AttachmentModel>(context.Request.Body.ReadStreamAsString());
                if (attachment != null && attachment.FileName != null)
                {
                    // sanitize the file name so it cannot point outside the directory
                    var cleanName = attachment.FileName.SanitizedFileName();
                    if (!string.IsNullOrWhiteSpace(cleanName))
                    {
                        // retain the extension from the stored file and the name from the client request
                        // this is to preserve the extension when displaying
                        request.FileName = Path.GetFileNameWithoutExtension(cleanName) + Path.GetExtension(request.FileName);
                    }
                }
                var content = new ObjectContent<CreateDownloadModel>(request, new JsonMediaTypeFormatter());
                // The JSON formatter is given explicitly, so the outgoing body is always JSON,
                // whatever the incoming request used.
                outgoingRequest.Content = content;
                return Task.FromResult(0);
            }

            return base.SetRequestBody(context, outgoingRequest, requestMapping, requestValues);
        }

        /// <summary>
        /// Process the response from the attachment service proxy. This includes mapping response code, headers, and content.
        /// </summary>
        /// <param name="context">Incoming request context.</param>
        /// <param name="incomingResponse">Incoming response.</param>
        /// <param name="requestMapping">Current mapping.</param>
        /// <param name="requestValues">Dictionary populated with mapping values that may be referenced when building new requests.</param>
        /// <returns>An OWIN tasking running the middleware.</returns>
        protected override async Task ProcessResponse(IOwinContext context, HttpResponseMessage incomingResponse, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (incomingResponse == null)
            {
                throw new ArgumentNullException("incomingResponse");
            }

            if (requestMapping == null)
            {
                throw new ArgumentNullException("requestMapping");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            // Only the two upload routes record an attachment entry. All other routes pass the
            // service response through unchanged.
            if (requestMapping.SourceRoute.EndsWith("/upload", StringComparison.OrdinalIgnoreCase))
            {
                // process creation of attachment activity
                if (incomingResponse.IsSuccessStatusCode)
                {
                    try
                    {
                        AttachmentActivityModel attachmentActivity = null;

                        // extract the attachment model from the response
                        var attachment = await incomingResponse.Content.ReadAsAsync<AttachmentModel>();
                        if (attachment != null)
                        {
                            // get the return attachment information
                            attachmentActivity = new AttachmentActivityModel
                            {
                                FileId = attachment.AttachmentId,
                                FileName = attachment.FileName,
                                FileSize = attachment.FileSize.Value
                            };

                            // get parent activity id from the query string if possible..
                            int parentId;
                            // A numeric parentActivityId in the query string takes precedence over
                            // the one in the route. A non-numeric query value falls through to the
                            // route value.
                            var parentIdQueryValue = context.Request.Query.Get(ParentActivityIdPlaceholder);
                            if (!string.IsNullOrWhiteSpace(parentIdQueryValue) && int.TryParse(parentIdQueryValue, out parentId))
                            {
                                // setting the ParentActivityId marks the file Active
                                attachmentActivity.ParentActivityId = parentId;
                            }
                            else if (requestValues.ContainsKey(ParentActivityIdPlaceholder))
                            {
                                // use parentActivityId if a value was provided in the route
                                attachmentActivity.ParentActivityId = int.Parse(requestValues[ParentActivityIdPlaceholder]);
                            }

                            var activityProvider = GetActivityProvider();
                            if (attachmentActivity.ParentActivityId.HasValue)
                            {
                                // The parent is fetched with the update operation, so only a
                                // parent that reports IsUpdateable may receive the new attachment
                                // entry. A parent that is not found here does not block the
                                // upload.
                                var e = activityProvider.GetActivity(attachmentActivity.ParentActivityId.Value, Operation.Update);
                                if (e != null && !e.IsUpdateable)
                                {
                                    // Thrown inside the try so that the catch below turns it into
                                    // a 422 carrying this message, rather than a 500.
                                    throw new InvalidInputException(Resources.Error_CannotUploadToNonDraftEmailActivity);
                                }
                            }

                            // An empty displayName leaves the display name unset instead of
                            // clearing it.
                            var displayName = context.Request.Query.Get("displayName");
                            if (!string.IsNullOrEmpty(displayName))
                            {
                                attachmentActivity.DisplayName = displayName;
                            }

                            // The entry is created only when the attachment service returned a
                            // model. Otherwise the response body serializes a null
                            // attachmentActivity.
                            attachmentActivity = (AttachmentActivityModel)activityProvider.CreateOrUpdateActivity(attachmentActivity.ToInternalModel(), context.Authentication.User.Identity);
                        }

                        // The status and headers come from the attachment service, but the body is
                        // replaced by the created entry.
                        context.Response.StatusCode = (int)incomingResponse.StatusCode;
                        CopyResponseHeaders(incomingResponse, context.Response);

                        // Write the response content
                        // manually set the Content-Type header.
                        // The original content type should be retained so that the frontend doesn't need to change when switching between self-hosted versus proxied services
                        context.Response.ContentType = "application/json; charset=UTF-8";

                        var serializer = new JsonSerializer();
                        var reponseWriter = new StreamWriter(context.Response.Body);
                        serializer.Serialize(reponseWriter, attachmentActivity);
                        // The writer is flushed so the serialized JSON reaches the response body
                        // before the method returns.
                        await reponseWriter.FlushAsync();
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception);

                        // error processing the uploaded attachment
                        if (exception is InvalidInputException)
                        {
                            // Every failure while recording the entry, including a missing
                            // FileSize, is reported through the base processing. Only
                            // InvalidInputException keeps its message.
                            incomingResponse.StatusCode = (HttpStatusCode)422;
                            incomingResponse.Content = new StringContent(exception.Message);
                        }
                        else
                        {
                            incomingResponse.StatusCode = HttpStatusCode.InternalServerError;
                            incomingResponse.Content = new StringContent(string.Empty);
                        }
                        // The base processing writes the replaced status and content back to the
                        // caller.
                        await base.ProcessResponse(context, incomingResponse, requestMapping, requestValues);
                    }
                }
                else
                {
                    await base.ProcessResponse(context, incomingResponse, requestMapping, requestValues);
                }
            }
            else
            {
                await base.ProcessResponse(context, incomingResponse, requestMapping, requestValues);
            }
        }

        /// <summary>
        /// To prevent Security issues, reject the request if the parent activity id is not a child of the requested activity
        /// </summary>
        /// <param name="context">The Context of the request</param>
        /// <param name="activity">The Activity to query for</param>
        private static void ValidateParentActivityId(IOwinContext context, ActivityModel activity)
        {
            int parentId;
            var parentIdQueryValue = context.Request.Query.Get(ParentActivityIdPlaceholder);
            // A missing or non-numeric query value skips the check entirely, so the constraint
            // applies only when a numeric parentActivityId is given.
            if (!string.IsNullOrWhiteSpace(parentIdQueryValue) && int.TryParse(parentIdQueryValue, out parentId))
            {
                var attachments = activity.RecurseChildActivities();

                bool foundAttachment = false;
                // The loop checks every descendant, at any depth, rather than only direct
                // children.
                foreach (var a in attachments)
                {
                    if (a.ActivityId == parentId)
                    {
                        foundAttachment = true;
                    }
                }

                if (!foundAttachment)
                {
                    // This is not converted to an HTTP status here, so the handling depends on the
                    // callers up the middleware chain.
                    throw new SecurityException("Parent Activity ID must be a child activity of the mapped parent activity");
                }
            }
        }
    }
}
