using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class Device
    {
        public Device(int id, string name, int session, string type, int lifetime = 86400)
        {
            Id = id;
            Name = name;
            Session = session;
            Type = type;
            EndOfLife = DateTimeOffset.UtcNow.AddSeconds(lifetime);
        }

        public DateTimeOffset EndOfLife { get; private set; }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public int Session { get; private set; }

        public string Type { get; private set; }

        public void ResetEndOfLife(int lifetime)
        {
            EndOfLife = DateTimeOffset.UtcNow.AddSeconds(lifetime);
        }
    }

    public class DeviceMgr
    {
        private static readonly object Locker = new object();

        private readonly ConcurrentDictionary<string, int> deviceName2Id;
        private readonly ConcurrentDictionary<int, Device> id2Device;

        public DeviceMgr()
        {
            deviceName2Id = new ConcurrentDictionary<string, int>();
            id2Device = new ConcurrentDictionary<int, Device>();
        }

        public void AddDevice(Device device)
        {
            lock (Locker)
            {
                id2Device[device.Id] = device;
                deviceName2Id[device.Name] = device.Id;
            }
        }

        public void CheckConnections(LwHandler handler)
        {
            var now = DateTimeOffset.UtcNow;
            if (id2Device == null)
            {
                return;
            }
            var expired = id2Device.Values.ToList().Where(item => item.EndOfLife.CompareTo(now) < 0);
            foreach (var device in expired)
            {
                handler.HandleUnRegister(device.Id);
            }
        }

        public Device GetDevice(int devId)
        {
            lock (Locker)
            {
                Device device = null;
                id2Device.TryGetValue(devId, out device);
                return device;
            }
        }

        public int GetDeviceId(string name)
        {
            lock (Locker)
            {
                if (name == null)
                {
                    return -1;
                }
                int id;
                if (!deviceName2Id.TryGetValue(name, out id))
                {
                    id = -1;
                }

                return id;
            }
        }

        public IEnumerable<Device> GetDevices()
        {
            return id2Device.Values.ToList();
        }

        public void RemoveDevice(int id)
        {
            lock (Locker)
            {
                Device device;
                if (id2Device.TryRemove(id, out device))
                {
                    deviceName2Id.TryRemove(device.Name, out id);
                }
            }
        }

        public void RemoveSession(int session)
        {
            lock (Locker)
            {
                foreach (var entry in id2Device.Where(entry => entry.Value.Session == session))
                {
                    RemoveDevice(entry.Key);
                }
            }
        }

        public void UpdateDevice(int id, int lifetime)
        {
            lock (Locker)
            {
                if (id2Device.ContainsKey(id))
                {
                    id2Device[id].ResetEndOfLife(lifetime);
                }
            }
        }
    }
}
