/*
 * Builds, checks and encodes a print-server message carrying a transaction id, message id, typed
 * payload, user, tenant, expiry, timestamp and optional string headers. The factory methods give
 * each new message a fresh unique id and the current UTC time. The response helpers reuse the
 * request's transaction, user and tenant so a reply stays tied to its request. SerializePayload
 * validates, then writes a fixed field sequence behind a magic-and-version preamble.
 * DeserializePayload reads that sequence back in the same order and rejects a wrong preamble or a
 * repeated header key.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Logging;

namespace CommCommon.Messages.PStoMS;

public class PrintServerMessage : Message
{
    public static PrintServerMessage CreateTextPayload(
        ulong transactionId,
        string messageId,
        string payload,
        int expirationSeconds,
        string userId,
        string tenantId)
    {
        return Create(transactionId, messageId, "text/plain", payload, expirationSeconds, userId, tenantId);
    }

    public static PrintServerMessage CreateJsonPayload(
        ulong transactionId,
        string messageId,
        string payload,
        int expirationSeconds,
        string userId,
        string tenantId)
    {
        return Create(transactionId, messageId, "application/json", payload, expirationSeconds, userId, tenantId);
    }

    /// <summary>
    /// Sets every required member, so the result passes AssertMessageValidity as long as messageId
    /// is non-empty; ExtraHeaders stays unset.
    /// </summary>
    public static PrintServerMessage Create(
        ulong transactionId,
        string messageId,
        string mimeType,
        string payload,
        int expirationSeconds,
        string userId,
        string tenantId)
    {
        return new PrintServerMessage
        {
            MessageUniqueId = Guid.NewGuid(),
            TransactionId = transactionId,
            MessageId = messageId,
            PayloadMimeType = mimeType,
            Payload = payload,
            UserId = userId,
            TenantId = tenantId,
            ExpirationSeconds = expirationSeconds,
            TimeStampUnixMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
    }

    /// <summary>
    /// Packs the magic into the upper 16 bits and the version into the low bits: 8073 &lt;&lt; 16 |
    /// 1 gives 529072129.
    /// </summary>
    public uint Preamble => (uint)Constants.PrintServerResponseMagic << 16 | Constants.PrintServerResponseVersion1;

    public required Guid MessageUniqueId { get; set; }

    public ulong TransactionId { get; set; }

    public required string MessageId { get; set; }

    public string? PayloadMimeType { get; set; }

    public string? Payload { get; set; }

    public required string UserId { get; set; }

    public required string TenantId { get; set; }

    public required int ExpirationSeconds { get; set; }

    public required long TimeStampUnixMilliseconds { get; set; }

    public Dictionary<string, string>? ExtraHeaders { get; set; }

    /// <summary>
    /// Passes the PrintServerMessage type code (27) to the base class.
    /// </summary>
    public PrintServerMessage()
        : base((int)MessageType.PrintServerMessage)
    {
        Clear();
    }

    /// <summary>
    /// Zero means the message never expires; otherwise it expires once now passes timestamp plus
    /// the given seconds, e.g. stamped at T with 30 seconds it counts as expired after T+30s.
    /// </summary>
    public bool IsExpired =>
        ExpirationSeconds != 0 && DateTimeOffset.FromUnixTimeMilliseconds(TimeStampUnixMilliseconds).AddSeconds(ExpirationSeconds) < DateTimeOffset.UtcNow;

    /// <summary>
    /// Copies this message's transaction, user and tenant into the reply; ExtraHeaders are not
    /// carried over.
    /// </summary>
    public PrintServerMessage CreateJsonResponse(string messageId, string payload, int expirationInSeconds)
    {
        return CreateJsonPayload(TransactionId, messageId, payload, expirationInSeconds, UserId, TenantId);
    }

    public PrintServerMessage CreateTextResponse(string messageId, string payload, int expirationInSeconds)
    {
        return CreateTextPayload(TransactionId, messageId, payload, expirationInSeconds, UserId, TenantId);
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        // Runs before any write, so an invalid message throws without this method emitting any of
        // its fields.
        AssertMessageValidity();

        // The write order below is the wire format and must match DeserializePayload field for
        // field.
        writer.Write(Preamble);
        writer.Write(TransactionId);
        writer.WriteDratavoString(MessageId);
        writer.WriteDratavoString(PayloadMimeType);
        writer.WriteDratavoString(Payload);
        writer.WriteDratavoString(UserId);
        writer.WriteDratavoString(TenantId);
        writer.Write(ExpirationSeconds);
        writer.Write(TimeStampUnixMilliseconds);

        // Null and empty header maps are both written as a count of 0.
        if (ExtraHeaders is { Count: > 0 })
        {
            writer.Write(ExtraHeaders.Count);
            foreach (var item in ExtraHeaders)
            {
                writer.WriteDratavoString(item.Key);
                writer.WriteDratavoString(item.Value);
            }
        }
        else
        {
            writer.Write(0);
        }
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        var val = reader.ReadUInt32();
        // Only the upper 16 bits and the low 8 bits are checked; bits 8 to 15 are not examined.
        var magic = (ushort)(val >> 16);
        if (magic != Constants.PrintServerResponseMagic)
        {
            throw new InvalidOperationException($"Could not recognize the message preamble: {val}");
        }

        var version = (byte)(val & 0xFF);
        if (version != Constants.PrintServerResponseVersion1)
        {
            throw new InvalidOperationException($"Incorrect message version: {version}. Version {Constants.PrintServerResponseVersion1} was expected.");
        }

        // MessageUniqueId is not part of the encoded form and is not set here.
        TransactionId = reader.ReadUInt64();
        MessageId = reader.ReadDratavoString();
        PayloadMimeType = reader.ReadDratavoString();
        Payload = reader.ReadDratavoString();
        UserId = reader.ReadDratavoString();
        TenantId = reader.ReadDratavoString();
        ExpirationSeconds = reader.ReadInt32();
        TimeStampUnixMilliseconds = reader.ReadInt64();

        var numItems = reader.ReadInt32();
        // Always a non-null dictionary after reading, so a message sent with null headers comes
        // back with an empty map; a count of zero or below reads no pairs.
        ExtraHeaders = [];
        for (var i = 0; i < numItems; ++i)
        {
            var key = reader.ReadDratavoString();
            var payload = reader.ReadDratavoString();
            // TryAdd fails on a repeated key, which aborts the whole read instead of keeping
            // either value.
            if (!ExtraHeaders.TryAdd(key, payload))
            {
                throw new InvalidOperationException("Key duplication in extra headers: " + key);
            }
        }
    }

    /// <summary>
    /// PayloadMimeType, Payload, UserId and TenantId are not checked here.
    /// </summary>
    private void AssertMessageValidity()
    {
        if (MessageUniqueId == Guid.Empty)
        {
            throw new InvalidOperationException("Message unique Id is empty");
        }

        if (TimeStampUnixMilliseconds == 0)
        {
            throw new InvalidOperationException("Time stamp is missing");
        }

        if (string.IsNullOrEmpty(MessageId))
        {
            throw new InvalidOperationException("Message Id is missing");
        }
    }

    public override string ToString()
    {
        // Includes the full payload text.
        return $"{MessageType.PrintServerMessage.ToString()} t:{TransactionId};bt:{MessageId};b:{Payload}";
    }

    private static readonly ILogger Log = new LazyLogger(typeof(PrintServerMessage));
}
