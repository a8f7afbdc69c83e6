/*
 * Wraps an IDevice and adds a dictionary of captured property values. Every IDevice member
 * forwards to the wrapped device, and TryGetCapturedProperty looks extra values up by property id.
 * Equality, hashing and ordering use only Id, so the wrapper equals any IDevice with the same Id,
 * including the device it wraps.
 */
namespace Dratavo.Connect.ManagementServer.Cache;

using DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;

public class DeviceWithCapturedProperties : IDevice, IComparable<IDevice>
{
   IDevice _wrapped;
   /// <summary>
   /// Holds the captured values keyed by property id; the caller's dictionary is kept as passed,
   /// with its key comparer.
   /// </summary>
   Dictionary<string, string> _captured;

   public DeviceWithCapturedProperties(IDevice wrapped, Dictionary<string, string> captured)
   {
      _wrapped = wrapped;
      _captured = captured;
   }

   public int Id => _wrapped.Id;

   public string Name => _wrapped.Name;

   public string Description => _wrapped.Description;

   public int? DeviceTypeId => _wrapped.DeviceTypeId;

   public int? ProtocolAdapterId => _wrapped.ProtocolAdapterId;

   public int ProtocolId => _wrapped.ProtocolId;

   public int? ProtocolInstanceId => _wrapped.ProtocolInstanceId;

   public string InternalId => _wrapped.InternalId;

   public bool Approved => _wrapped.Approved;

   public bool Deleted => _wrapped.Deleted;

   public bool UnenrolledManually => _wrapped.UnenrolledManually;

   public DateTimeOffset? ApprovalDate => _wrapped.ApprovalDate;

   public DateTimeOffset? LastUpdate => _wrapped.LastUpdate;

   public DateTimeOffset DiscoverDate => _wrapped.DiscoverDate;

   public DeviceStatus Status => _wrapped.Status;

   public string Fingerprint => _wrapped.Fingerprint;

   public string ActiveIpAddress => _wrapped.ActiveIpAddress;

   public DateTimeOffset? LastSeenTime => _wrapped.LastSeenTime;

   public ConnectionStatus ConnectionStatus => _wrapped.ConnectionStatus;

   public DateTimeOffset? LastConnectionCheckTime => _wrapped.LastConnectionCheckTime;

   public DateTimeOffset? LastConnectionUpdateTime => _wrapped.LastConnectionUpdateTime;

   public int? RemoteControlPaId => _wrapped.RemoteControlPaId;

   public ComplianceStatus ComplianceStatus => _wrapped.ComplianceStatus;

   public bool NewFirmwareAvailable => _wrapped.NewFirmwareAvailable;

   /// <summary>
   /// Returns false with val set to null when the property id has no captured value.
   /// </summary>
   public bool TryGetCapturedProperty(
      string propId, 
      out string val)
   {
      return _captured.TryGetValue(propId, out val);
   }

   /// <summary>
   /// Any non-IDevice object, null included, is unequal, and no property other than Id is compared.
   /// </summary>
   public override bool Equals(object obj)
   {
      IDevice other = obj as IDevice;
      if (other == null)
      {
         return false;
      }
      else
      {
         return Id == other.Id;
      }
   }

   public override int GetHashCode()
   {
      // Uses Id directly so that it agrees with Equals.
      return Id;
   }

   public int CompareTo(
      IDevice other)
   {
      // Orders by Id alone, for example Id 3 sorts before Id 7.
      return Id.CompareTo(other.Id);
   }
}
