// Stand-in for Facepunch.Steamworks' Achievement (namespace Steamworks.Data), written for this
// project from its callers in src/. No Steam user is ever signed in: achievements stay locked, and
// Trigger/Clear requests are only recorded (TriggerRequests, ClearRequests) for a host.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks.Data
{
    public struct Achievement
    {
        private static readonly List<string> triggerRequests = new List<string>();
        private static readonly List<string> clearRequests = new List<string>();

        private readonly string identifier;

        static Achievement()
        {
            Host.ResetHooks += () =>
            {
                triggerRequests.Clear();
                clearRequests.Clear();
            };
        }

        public Achievement(string name)
        {
            identifier = name;
        }

        /// <summary>Host read-back: the ids Trigger was called for, in order.</summary>
        public static IReadOnlyList<string> TriggerRequests => triggerRequests;

        /// <summary>Host read-back: the ids Clear was called for, in order.</summary>
        public static IReadOnlyList<string> ClearRequests => clearRequests;

        /// <summary>Whether the signed-in user has it: always false, as there is none.</summary>
        public bool State => false;

        /// <summary>Asks Steam to unlock it; fails (false) with no signed-in user.</summary>
        public bool Trigger(bool apply = true)
        {
            triggerRequests.Add(identifier);
            return false;
        }

        /// <summary>Asks Steam to lock it again; fails (false) with no signed-in user.</summary>
        public bool Clear()
        {
            clearRequests.Add(identifier);
            return false;
        }

        public override string ToString() => identifier;
    }
}
