/*
 * Runs a protocol adapter's startup validation as a one-shot process. Init builds the file
 * protector, creates the output folder, and decrypts and parses the input JSON. Start then sends
 * one InitializeProtocol4 message per entry of the InitActions array to the registered handler, in
 * parallel, and waits for all of them. The handler answers through Send, where success responses
 * are queued and an error reply, an unparsable reply or unreachable API instances end the run.
 * Failures in Send, Start and input loading go through LogErrorOutputAndExit, which writes an
 * encrypted invalid result and exits with -1; derived classes finish the run in
 * FinalizeValidation.
 */
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using IConnectionInfo = Dratavo.IoT.Protocols.Utilities.PACommon.Connections.IConnectionInfo;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Base class for all protocol adapters to handle the validation process during startup for validating
/// the user's configuration and ensuring the protocol adapter doesn't crash due to invalid configurations.
/// </summary>
public abstract class BaseValidationHandlerNG : IConnection<InputNG>
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
    /// <summary>
    /// Key of the JSON array in the decrypted input that Start iterates, one message per element.
    /// </summary>
    protected const string InitActionsJsonToken = nameof(InitActions);

    /// <summary>
    /// Filled from the parallel handler tasks through Send, hence a concurrent queue; only
    /// responses that passed every check in Send are added.
    /// </summary>
    protected ConcurrentQueue<InputNG> initializeResults = new();
    protected IMessageHandler<InputNG> handler;
    protected BaseDataProtector validationFileProtector;
    /// <summary>
    /// Volatile so that Send, running on handler threads, sees the flag set by Close without taking
    /// a lock.
    /// </summary>
    protected volatile bool isClosed;

    protected BaseValidationHandlerNG(string inputFilePath, string outputFilePath, string encryptionKey, BaseStateObject stateObject)
    {
        InputFilePath = inputFilePath;
        OutputFilePath = outputFilePath;
        EncryptionKey = encryptionKey;
        StateObject = stateObject;
    }

    public string InputFilePath { get; set; }
    public string OutputFilePath { get; set; }
    public string EncryptionKey { get; set; }
    protected BaseStateObject StateObject { get; }
    protected JsonNode InputFileDataToken { get; set; }
    /// <summary>
    /// Derived adapters override this with true to accept success responses that still list
    /// unreachable API instances.
    /// </summary>
    protected virtual bool AllowUnreachableApiInstances => false;

    public abstract void FinalizeValidation();

    /// <summary>
    /// Gets the instance of <see cref="BaseDataProtector"/> that can be used to encrypt/decrypt validation files.
    /// The instance is created by <see cref="GetValidationFileProtector"/> and used by the validation handler
    /// so it can load the validation input from the validation input json and write the validation output to the
    /// output file. Protocol adapter implementations should override this to match the way they encrypt the
    /// validation input file and the output file so they can be decrypted successfully inside the validation
    /// handler.
    /// </summary>
    public virtual BaseDataProtector GetValidationFileProtector()
    {
        // EncryptionKey must be Base64; any other text makes Convert.FromBase64String throw
        // FormatException, and that propagates out of Init because this call sits outside any try
        // block.
        return new NgAESDataProtector("secure validation files", Convert.FromBase64String(EncryptionKey), GlobalLogManager.CreateLogWrapper<NgAESDataProtector>());
    }

    public void Send(InputNG rmsg, IMessageHandler sender)
    {
        try
        {
            // No need to process anything if the listener is closed
            var _isClosedSnapshot = isClosed;
            if (_isClosedSnapshot)
            {
                return;
            }

            if (rmsg.MessageId == "Error")
            {
                // LogErrorOutputAndExit terminates the process, so no later step runs for an error
                // reply.
                LogErrorOutputAndExit($"Failed to process initialization message: {rmsg.Resource}");
            }

            if (rmsg.MessageId == "Success")
            {
                // Resource is turned back into text and parsed; a JSON null yields null and is
                // handled below, while malformed text throws into the catch.
                var parsedResult = JsonSerializer.Deserialize<InitializeProtocolSuccessResponse>(rmsg.Resource!.ToString(), JsonSerializerOptions);
                if (parsedResult == null)
                {
                    LogErrorOutputAndExit($"Failed to parse initialization success message: {rmsg.Resource}");
                }
                else if (!AllowUnreachableApiInstances &&
                         parsedResult.UnreachableApiInstanceAddresses is { Count: > 0 })
                {
                    LogErrorOutputAndExit($"Failed to connect to the following API instances during initialization: {string.Join(", ", parsedResult.UnreachableApiInstanceAddresses)} (API ID: {rmsg.ApiId})");
                }

                initializeResults.Enqueue(rmsg);
            }
        }
        catch (Exception ex)
        {
            LogErrorOutputAndExit("Failed to process initialization message: " + ex.Message);
        }
    }

    public void AddListener(
        IMessageHandler listener,
        string? eventName = null,
        Func<IListenerManager, EventArgs, Task>? callback = null,
        int listenerPriorityForEvent = 0)
    {
        // Only the handler is kept; event name, callback and priority are ignored. A listener that
        // does not implement IMessageHandler<InputNG> throws InvalidCastException. This must run
        // before Start, which calls the handler.
        handler = (IMessageHandler<InputNG>)listener;
    }

    public void RemoveListener(IMessageHandler listener, string? eventName = null)
    {
    }

    public virtual void Init()
    {
        // The order matters: the protector must exist before the input can be decrypted, and the
        // output folder must exist before a load failure can be written out.
        validationFileProtector = GetValidationFileProtector();
        EnsureOutputPathExists();
        LoadInputDataFromFile();
    }

    public virtual void Start()
    {
        try
        {
            // If InitActions is missing or is not an array, this yields null, and the loop below
            // throws into the catch.
            var initActions = InputFileDataToken[InitActionsJsonToken] as JsonArray;
            // Ids count up from 0 in array order, so the third action gets id 2; each message
            // expires 120,000 ms (two minutes) after it is built.
            uint transactionIdCounter = 0;
            var initializeTasks = new List<Task>();
            foreach (var initAction in initActions)
            {
                // Send messages out in parallel to validate all connections to any agent/API instances
                var initMsg = new InputNG("InitializeProtocol4", ConnectionInfo.Default)
                {
                    TransactionId = transactionIdCounter++,
                    UnixTransactionExpiryTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120_000,
                    Resource = initAction["Resource"],
                    ApiId = initAction["ApiId"]?.GetValue<string>()
                };

                // Task.Run starts every send at once; the handler reports back through Send with
                // this object as the sender.
                initializeTasks.Add(Task.Run(async () => await handler.HandleMessageAsync(initMsg, this).ConfigureAwait(false)));
            }

            // Wait until all tasks complete
            Task.WaitAll(initializeTasks.ToArray());
        }
        catch (Exception ex)
        {
            // Task.WaitAll wraps handler failures in an AggregateException, so the logged text is
            // that wrapper's message.
            LogErrorOutputAndExit("Exception when starting validation: " + ex.Message);
        }
    }

    protected virtual void EnsureOutputPathExists()
    {
        try
        {
            // An output path with no directory part makes CreateDirectory throw, which ends in the
            // catch.
            var directoryInfo = Directory.CreateDirectory(Path.GetDirectoryName(OutputFilePath)!);
            if (!directoryInfo.Exists)
            {
                // This logs and exits directly, since no result file can be written without its
                // folder.
                Log.Error($"Could not create output folder for {OutputFilePath}");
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
            var fileContents = File.ReadAllText(InputFilePath);
            if (!validationFileProtector.TryDecrypt(fileContents, out var jsonString))
            {
                // Undecryptable contents end the run before any parsing.
                LogErrorOutputAndExit("Failed to decrypt input file data during validation");
            }
            // Text that is not valid JSON throws here and reaches the catch.
            InputFileDataToken = JsonNode.Parse(jsonString);
        }
        catch (Exception ex)
        {
            LogErrorOutputAndExit("Failed to load input file data during validation: " + ex.Message);
        }
    }

    protected virtual void WriteToOutputFile(ProtocolAdapterValidationResult validationResult)
    {
        try
        {
            var contents = validationFileProtector.Encrypt(validationResult?.Serialize());
            File.WriteAllText(OutputFilePath, contents);
        }
        catch (Exception ex)
        {
            // This logs and exits directly because LogErrorOutputAndExit calls this method, and a
            // lasting write failure would otherwise recurse.
            Log.Error($"Failed to write validation output to file: {ex.Message}");
            Environment.Exit(-1);
        }
    }

    public virtual void Close()
    {
        // Only stops Send from handling further responses; sends already running are not
        // cancelled.
        isClosed = true;
    }

    private readonly object writeOutputAndExitLock = new();

    protected virtual void LogErrorOutputAndExit(string errorMsg)
    {
        // Serializes failures from parallel tasks: the first thread writes its result and exits
        // while holding the lock, so later callers wait instead of overwriting the file.
        lock (writeOutputAndExitLock)
        {
            Log.Error(errorMsg);
            var validationResult = new ProtocolAdapterValidationResult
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
