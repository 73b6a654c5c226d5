// Stand-in for FMOD for Unity's RuntimeManager and RuntimeUtils (namespace FMODUnity), written for
// this project from its callers in src/. Nothing is played: one-shots are recorded, instances and
// buses keep state that a host reads back (PlayedOneShots, CreatedInstances, InstancesOf, GetBus).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>Thrown for an event path that names no event (here: an empty path).</summary>
    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path)
            : base("[FMOD] Event not found: " + path)
        {
        }
    }

    public static class RuntimeManager
    {
        private static readonly List<(string Path, Vector3? Position)> oneShots = new List<(string Path, Vector3? Position)>();
        private static readonly List<EventInstance> instances = new List<EventInstance>();
        private static readonly Dictionary<string, BusRecord> buses = new Dictionary<string, BusRecord>();
        private static readonly Dictionary<(int, int, int, int), string> guidPaths = new Dictionary<(int, int, int, int), string>();

        static RuntimeManager()
        {
            Host.ResetHooks += () =>
            {
                oneShots.Clear();
                instances.Clear();
                buses.Clear();
            };
            Host.BeforeUpdate += AdvanceTimelines;
        }

        /// <summary>Host read-back: every one-shot played, in order; Position is null for a non-positional call.</summary>
        public static IReadOnlyList<(string Path, Vector3? Position)> PlayedOneShots => oneShots;

        /// <summary>Host read-back: every instance created (by CreateInstance or an emitter), in order.</summary>
        public static IReadOnlyList<EventInstance> CreatedInstances => instances;

        /// <summary>Host read-back: the instances created for one event path.</summary>
        public static EventInstance[] InstancesOf(string path)
            => instances.Where(i => i.record.Path == path).ToArray();

        public static GUID PathToGUID(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            byte[] bytes;
            if (path.StartsWith("{") && Guid.TryParse(path, out Guid parsed)) bytes = parsed.ToByteArray();
            else bytes = MD5.HashData(Encoding.UTF8.GetBytes(path));
            var guid = new GUID
            {
                Data1 = BitConverter.ToInt32(bytes, 0),
                Data2 = BitConverter.ToInt32(bytes, 4),
                Data3 = BitConverter.ToInt32(bytes, 8),
                Data4 = BitConverter.ToInt32(bytes, 12)
            };
            guidPaths[Key(guid)] = path;
            return guid;
        }

        public static EventInstance CreateInstance(string path) => CreateInstance(PathToGUID(path));

        public static EventInstance CreateInstance(GUID guid)
        {
            if (!guidPaths.TryGetValue(Key(guid), out string path)) throw new EventNotFoundException(guid.Data1.ToString("x8") + "...");
            var instance = new EventInstance(new EventRecord { Path = path });
            instances.Add(instance);
            return instance;
        }

        public static void PlayOneShot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }
            oneShots.Add((path, null));
        }

        public static void PlayOneShot(string path, Vector3 position)
        {
            if (string.IsNullOrEmpty(path))
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }
            oneShots.Add((path, position));
        }

        /// <summary>The bus at a path such as "bus:/Music"; the same path gives the same bus (volume 1 at first).</summary>
        public static Bus GetBus(string path)
        {
            if (!buses.TryGetValue(path, out BusRecord record))
            {
                record = new BusRecord();
                buses[path] = record;
            }
            return new Bus(record);
        }

        private static (int, int, int, int) Key(GUID g) => (g.Data1, g.Data2, g.Data3, g.Data4);

        private static void AdvanceTimelines()
        {
            foreach (EventInstance instance in instances)
                if (instance.record.Valid && instance.record.State == PLAYBACK_STATE.PLAYING)
                    instance.record.TimelineSeconds += Time.unscaledDeltaTime;
        }
    }

    public static class RuntimeUtils
    {
        private static VECTOR ToFMODVector(Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D
            {
                position = ToFMODVector(pos),
                forward = new VECTOR { z = 1f },
                up = new VECTOR { y = 1f },
                velocity = new VECTOR()
            };
        }
    }
}
