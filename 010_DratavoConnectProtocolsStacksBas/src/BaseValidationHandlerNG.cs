using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// ValidationHandler class to hold connections information for JSON / Settings validation at the time of upload.
    /// Extend this class and override necessary functions as per the protocol adapter.
    /// <para>
    /// During validation, the command is essentially executed as follows (all read/written into Protocol specified in the command):
    /// <code>
    /// [Plugin execution] InputFile --> TE Engine --> OutputFile --> CoreService (validation status flushed to CMS)
    /// </code>
    /// This is different to normal operation of a PA Plugin, where input/output are transferred via stdin/stdout respectively.
    /// </para>
    /// </summary>
    /// <param name="inputFilePath"> Input file from where data is fetched </param>
    /// <param name="outputFilePath"> Output file where results are stored </param>
    /// <param name="encryptionKey"> 
    /// Key to be used for encrypting / decrypting data in the input & output files. 
    /// The same key provided is stored in the metadata of the input / output files. 
    /// However, when running actual protocol adapter component (outside validation mode),
    /// these files are not involved, and the key would be different, so this is not a security risk.
    /// </param>
    /// <param name="stateObject"> Engine state object to be initialized </param>
    public abstract class BaseValidationHandlerNG(
        string inputFilePath,
        string outputFilePath,
        string encryptionKey,
        BaseStateObject stateObject
    ) : IConnection<InputNG>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        protected const string InitActionsJsonToken = "InitActions";
        private readonly object writeOutputAndExitLock = new();

        protected IMessageHandler<InputNG>? handler;
        protected BaseDataProtector validationFileProtector;
        protected volatile bool isClosed;
        protected ConcurrentQueue<InputNG> initializeResults = new();

        public string InputFilePath { get; set; } = inputFilePath;
        public string OutputFilePath { get; set; } = outputFilePath;
        public string EncryptionKey { get; set; } = encryptionKey;
        protected BaseStateObject StateObject { get; } = stateObject;
        protected JsonNode? InputFileDataToken { get; set; }
        protected virtual bool AllowUnreachableApiInstances => false;

        public abstract void FinalizeValidation();

        public virtual BaseDataProtector GetValidationFileProtector()
        {
            return new NgAESDataProtector(
                "secure validation files",
                Convert.FromBase64String(EncryptionKey),
                GlobalLogManager.CreateLogWrapper<NgAESDataProtector>());
        }

        /// <summary>
        /// Called concurrently from the parallel init tasks; any failure writes an error result and
        /// terminates the whole process.
        /// </summary>
        public void Send(InputNG rmsg, IMessageHandler sender)
        {
            try
            {
                // Messages arriving after Close are dropped.
                if (isClosed) return;

                // An "Error" message exits inside LogErrorOutputAndExit, so the following checks
                // never run for it.
                if (rmsg.MessageId == "Error")
                {
                    LogErrorOutputAndExit($"Failed to process initialization message: {rmsg.Resource}");
                }

                if (rmsg.MessageId == "Success")
                {
                    var initializeProtocol4Response = JsonSerializer.Deserialize<InitializeProtocolSuccessResponse>(rmsg.Resource.ToString(), JsonSerializerOptions);
                    if (initializeProtocol4Response == null)
                    {
                        LogErrorOutputAndExit($"Failed to parse initialization success message: {rmsg.Resource}");
                    }
                    else if (!AllowUnreachableApiInstances && initializeProtocol4Response.UnreachableApiInstanceAddresses != null && initializeProtocol4Response.UnreachableApiInstanceAddresses.Count > 0)
                    {
                        LogErrorOutputAndExit($"Failed to connect to the following API instances during initialization: {string.Join(", ", initializeProtocol4Response.UnreachableApiInstanceAddresses)} (API ID: {rmsg.ApiId})");
                    }

                    // Only successful, fully reachable responses are queued for FinalizeValidation
                    // to evaluate.
                    initializeResults.Enqueue(rmsg);
                }
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit($"Failed to process initialization message: {ex.Message}");
            }
        }

        public void AddListener(IMessageHandler listener, string? eventName = null, Func<IListenerManager, EventArgs, Task>? callback = null, int listenerPriorityForEvent = 0)
        {
            // Keeps only the last listener added; event name, callback and priority are ignored.
            handler = (IMessageHandler<InputNG>?)listener;
        }

        public void RemoveListener(IMessageHandler listener, string? eventName = null) { }

        /// <summary>
        /// The protector must exist before the input file is read, since loading decrypts with it.
        /// </summary>
        public virtual void Init()
        {
            validationFileProtector = GetValidationFileProtector();

            // Ensure the destination folder exists
            EnsureOutputPathExists();

            LoadInputDataFromFile();
        }

        public virtual void Start()
        {
            try
            {
                // A missing or non-array InitActions entry makes initActions null; the loop then
                // throws and the catch reports it as a start failure.
                var initActions = InputFileDataToken[InitActionsJsonToken] as JsonArray;
                uint txId = 0;

                // Run all in parallel as we don't necessarily know which ones depend on others, so it is safest to invoke. May not be the most performant way of doing it though.
                var tasks = new List<Task>();

                // Each action needs a "Resource" node; "ApiId" is optional and becomes null when
                // absent.
                foreach (var initMsg in initActions)
                {
                    var msg = new InputNG("InitializeProtocol4", ConnectionInfo.Default)
                    {
                        TransactionId = txId++,
                        UnixTransactionExpiryTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120_000,
                        Resource = initMsg["Resource"],
                        ApiId = initMsg["ApiId"]?.GetValue<string>()
                    };

                    // Actions run in parallel with no ordering, so none may rely on another having
                    // finished.
                    tasks.Add(Task.Run(async () => await handler.HandleMessageAsync(msg, this).ConfigureAwait(false)));
                }

                // Blocks until every action completes; a faulted task surfaces as an
                // AggregateException caught below.
                Task.WaitAll(tasks.ToArray());
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit($"Exception when starting validation: {ex.Message}");
            }
        }

        protected virtual void EnsureOutputPathExists()
        {
            try
            {
                var folderPath = Path.GetDirectoryName(OutputFilePath);
                // CreateDirectory succeeds when the folder already exists; a bare file name gives
                // a null or empty path and throws, which is reported below.
                var validationFileDirectory = Directory.CreateDirectory(folderPath);

                if (!validationFileDirectory.Exists)
                {
                    Log.Error($"Could not create output folder for {OutputFilePath}");
                    // No output file can be written yet, so the error is only logged before
                    // exiting.
                    Environment.Exit(-1);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to create output path for validation result: {ex.Message}");
                Environment.Exit(-1);
            }
        }

        protected virtual void LoadInputDataFromFile()
        {
            try
            {
                var inputFileContentEncrypted = File.ReadAllText(InputFilePath);
                var isDecrypted = validationFileProtector.TryDecrypt(inputFileContentEncrypted, out string payloadJson);
                if (!isDecrypted)
                {
                    // Exits the process, so JsonNode.Parse never runs on an undecrypted payload.
                    LogErrorOutputAndExit($"Failed to decrypt input file data during validation");
                }

                InputFileDataToken = JsonNode.Parse(payloadJson);
            }
            catch (Exception ex)
            {
                LogErrorOutputAndExit($"Failed to load input file data during validation: {ex.Message}");
            }
        }

        protected virtual void WriteToOutputFile(ProtocolAdapterValidationResult validationResult)
        {
            try
            {
                var encryptedOutput = validationFileProtector.Encrypt(validationResult?.Serialize());
                // Overwrites any existing output file.
                File.WriteAllText(OutputFilePath, encryptedOutput);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to write validation output to file: {ex.Message}");
                // Writing the result failed, so only the log records the error; calling
                // LogErrorOutputAndExit here would recurse into this method.
                Environment.Exit(-1);
            }
        }

        public virtual void Close()
        {
            isClosed = true;
        }

        protected virtual void LogErrorOutputAndExit(string errorMsg)
        {
            // Serializes concurrent failures so only one result file is written; the first thread
            // exits the process while others wait on the lock.
            lock (writeOutputAndExitLock)
            {
                Log.Error(errorMsg);
                var validationResult = new ProtocolAdapterValidationResult()
                {
                    IsValid = false,
                    ErrorInfo = errorMsg,
                    ProtocolAdapterType = StateObject.PaComponentType
                };
                WriteToOutputFile(validationResult);
                Environment.Exit(-1);
            }
        }

    }
}
