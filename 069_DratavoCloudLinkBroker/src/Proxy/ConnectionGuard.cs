/*
 * Keeps a block list of agent identifiers in a JSON file whose path comes from configuration,
 * mirrored in an in-memory concurrent dictionary. Every query reloads the file first, so changes
 * another process makes to the file are picked up. Every change rewrites the whole file from the
 * dictionary. File reads and writes are serialized through one static lock, and the Lazy wrapper
 * only ensures a load has happened before the dictionary is first used.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.Service;

namespace Dratavo.CloudLink.Broker.Proxy
{
    internal sealed class ConnectionGuard : IConnectionGuard
    {
        public const string AgentIdentifierReused = "Agent identifier reused.";
        public const string AgentIdentifierTokenMismatch = "Agent identifier/token mismatch.";

        /// <summary>
        /// Static, so every guard in the process serializes file access on the same lock.
        /// </summary>
        private static readonly object Synchronization = new object();
        
        private readonly ILogger<ConnectionGuard> _logger;
        private readonly ProxyConfiguration _configuration;
        private readonly FileSystemAccess _fileSystemAccess;
        /// <summary>
        /// The live entries, keyed by agent identifier; _blockedConnections returns this same
        /// instance after its first load.
        /// </summary>
        private readonly ConcurrentDictionary<string, BlockedConnection> _blockedConnectionsContainer = new ConcurrentDictionary<string, BlockedConnection>();
        private readonly Lazy<ConcurrentDictionary<string, BlockedConnection>> _blockedConnections;

        public ConnectionGuard(ILogger<ConnectionGuard> logger, ProxyConfiguration configuration, FileSystemAccess fileSystemAccess)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _fileSystemAccess = fileSystemAccess ?? throw new ArgumentNullException(nameof(fileSystemAccess));

            // The first access to Value runs Load and then hands back the shared container, so the
            // factory adds no state of its own.
            _blockedConnections = new Lazy<ConcurrentDictionary<string, BlockedConnection>>(() =>
            {
                Load();
                return _blockedConnectionsContainer;
            });
        }

        /// <summary>
        /// Determines whether the connection representing agent identifier is blocked.
        /// </summary>
        /// <param name="agentIdentifier">Agent identifier.</param>
        /// <returns>True if connection is blocked.</returns>
        public bool IsBlocked(string agentIdentifier)
        {
            if (string.IsNullOrWhiteSpace(agentIdentifier))
            {
                throw new ArgumentException(nameof(agentIdentifier));
            }

            // Reloads from disk on each call, so an entry removed from the file stops counting as
            // blocked here.
            Load();
            var isKeyBlocked = _blockedConnections.Value.ContainsKey(agentIdentifier);

            return isKeyBlocked;
        }

        public bool IsClaBlocked(string claIdentifier)
        {
            if (string.IsNullOrWhiteSpace(claIdentifier))
            {
                throw new ArgumentException(nameof(claIdentifier));
            }

            Load();
            // Matches by prefix rather than equality: a claIdentifier of "abc" counts as blocked
            // if "abc-1" is in the list.
            var isKeyBlocked = _blockedConnections.Value.Keys.Any(key => key.StartsWith(claIdentifier));

            return isKeyBlocked;
        }

        public bool Unblock(string claIdentifier)
        {
            if (string.IsNullOrWhiteSpace(claIdentifier))
            {
                throw new ArgumentException(nameof(claIdentifier));
            }

            if (!IsClaBlocked(claIdentifier))
            {
                return false;
            }

            // Every key that starts with the identifier is removed in turn. Any stops at the first
            // removal that reports failure, for example because another caller already removed
            // that key. The method then returns false and skips the save, and the next load
            // restores the removed entries from the file.
            lock (Synchronization)
            {
                if (_blockedConnections.Value.Keys
                    .Where(key => key.StartsWith(claIdentifier))
                    .Select(key => _blockedConnectionsContainer.TryRemove(key, out _))
                    .Any(deleted => !deleted))
                {
                    return false;
                }
            }

            // Called with no argument, so the file is rewritten from the dictionary without
            // reloading it first.
            SaveBlockedConnection();

            return true;
        }

        /// <summary>
        /// Adds connection to block list.
        /// </summary>
        /// <param name="agentIdentifier">Connection to block.</param>
        /// <param name="reason">Blocking reason.</param>
        public void Block(string agentIdentifier, string reason)
        {
            if (string.IsNullOrWhiteSpace(agentIdentifier))
                throw new ArgumentException(nameof(agentIdentifier));

            if (string.IsNullOrWhiteSpace(reason))
                throw new ArgumentException(nameof(reason));

            // IsBlocked also reloads the file, so the TryAdd below sees current entries. An
            // identifier that is already blocked is only logged, and TryAdd then fails, so neither
            // its reason nor its time changes.
            if (IsBlocked(agentIdentifier))
            {
                _logger.LogWarning($"The connection {agentIdentifier} is already blocked.");
            }

            var blockedConnection = new BlockedConnection(agentIdentifier, reason, DateTime.UtcNow);

            if (_blockedConnections.Value.TryAdd(agentIdentifier, blockedConnection))
            {
                // The file is written only when this call actually inserted the entry.
                SaveBlockedConnection(blockedConnection);
            }
        }

        /// <summary>
        /// Loads current blocked connections from physical file into memory.
        /// </summary>
        private void Load()
        {
            lock (Synchronization)
            {
                LoadImplementation();
            }
        }

        /// <summary>
        /// Serializes and saves current block list to physical file.
        /// </summary>
        /// <param name="blockedConnection">Connection to block.</param>
        private void SaveBlockedConnection(BlockedConnection blockedConnection = null)
        {
            // With an entry given, the file is reloaded and the entry added under the lock before
            // writing. This keeps entries written by others since the last load in the rewritten
            // file.
            lock (Synchronization)
            {
                if (blockedConnection != null)
                {
                    LoadImplementation();
                    _blockedConnectionsContainer.TryAdd(blockedConnection.AgentIdentifier, blockedConnection);
                }

                string json = JsonConvert.SerializeObject(_blockedConnectionsContainer.Values.ToList(), Formatting.Indented);
                File.WriteAllText(GetBlockedConnectionsFilePath(), json);
            }
        }

        /// <summary>
        /// Merges the file into the container. Keys missing from a successfully read file are
        /// dropped, then each file entry is added unless its key already exists, in which case the
        /// in-memory entry is kept.
        /// </summary>
        private void LoadImplementation()
        {
            var filePath = GetBlockedConnectionsFilePath();

            var blockedConnections = new System.Collections.Generic.List<BlockedConnection>();

            // No file means an empty block list.
            if (!File.Exists(filePath))
            {
                _blockedConnectionsContainer.Clear();
                return;
            }

            try
            {
                // FileShare.None makes the open fail with an IOException if the file is held open
                // elsewhere; that failure goes to the catch below.
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var streamReader = new StreamReader(fileStream))
                {
                    var fileContent = streamReader.ReadToEnd();
                    // A file whose content deserializes to null is treated as an empty list.
                    blockedConnections = JsonConvert.DeserializeObject<System.Collections.Generic.List<BlockedConnection>>(fileContent)
                        ?? new System.Collections.Generic.List<BlockedConnection>();
                }

                var fileKeys = blockedConnections.Select(connection => connection.AgentIdentifier).ToList();
                foreach (var key in _blockedConnectionsContainer.Keys.Except(fileKeys).ToList())
                {
                    _blockedConnectionsContainer.TryRemove(key, out _);
                }
            }
            catch (Exception ex)
            {
                // When reading or parsing fails, the error is only logged: nothing is removed, the
                // list is still empty, and the container keeps its current entries.
                _logger.LogError(ex.Message);
            }

            // Keys deleted from a successfully read file are removed above; entries in the file
            // are added here.
            foreach (var blockedConnection in blockedConnections)
            {
                _blockedConnectionsContainer.TryAdd(blockedConnection.AgentIdentifier, blockedConnection);
            }
        }

        private string GetBlockedConnectionsFilePath()
        {
            // Resolved against the entry assembly's folder on each call, so a relative setting
            // does not depend on the working directory.
            return _fileSystemAccess.GetApplicationRelativeFile(_configuration.BlockedConnectionsFilePath);
        }
    }
}
