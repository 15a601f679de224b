// Stand-in for the SWIM social SDK native plugin's memory: the records its pointers point at, handed out as handles.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Swim.Social.Internal
{
    /// <summary>
    /// The plugin's "native memory": an IntPtr is a GCHandle to one of the records below. Whoever
    /// receives a pointer owns it and gives it back with Free (the SDK's wrappers do so on Dispose).
    /// </summary>
    public static class NativeHeap
    {
        public static IntPtr Alloc(object Record)
        {
            return Record == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(Record));
        }

        public static T Get<T>(IntPtr Pointer) where T : class
        {
            return Pointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(Pointer).Target as T;
        }

        public static void Free(IntPtr Pointer)
        {
            if (Pointer != IntPtr.Zero)
                GCHandle.FromIntPtr(Pointer).Free();
        }

        /// <summary>Keeps one ANSI copy of a returned string alive per slot, as a native getter does.</summary>
        internal static IntPtr Ansi(ref IntPtr Slot, string Value)
        {
            if (Slot != IntPtr.Zero)
                Marshal.FreeHGlobal(Slot);
            Slot = Marshal.StringToHGlobalAnsi(Value ?? string.Empty);
            return Slot;
        }

        internal static IntPtr Array(IEnumerable<object> Items)
        {
            return Alloc(new NativeArray(Items));
        }
    }

    public sealed class NativeArray
    {
        public readonly List<object> Items;
        public NativeArray() { Items = new List<object>(); }
        public NativeArray(IEnumerable<object> Items) { this.Items = new List<object>(Items); }
    }

    public sealed class NativeSettings
    {
        public string UDID = string.Empty, ServerAddress = string.Empty, GameVersion = string.Empty;
        public string BlowFishKey = string.Empty, BlowFishPassword = string.Empty, ServerCAPath = string.Empty;
        public string NetworkIdUsedForAutoCheckin = string.Empty;
        public byte NetworkTypeUsedForAutoCheckin;
        public int AppId, ServerPort;

        public NativeSettings Clone() { return (NativeSettings)MemberwiseClone(); }
    }

    public sealed class NativeNetwork
    {
        public byte NetworkType;
        public string NetworkId;
    }

    public sealed class NativePlayer
    {
        public uint AccountId;
        public string PlayerName;
    }

    public sealed class NativeMessage
    {
        public uint SenderId;
        public string Topic, Body;
        public bool IsDurable;
        public long Time;
    }

    public sealed class NativePackage
    {
        public int AccountId;
        public string Package;
    }

    public sealed class NativeTournament
    {
        public int Id, BoardId, RoomId;
        public long StartTime, RoomTimeSpan;
        public int[] LeagueIds;
        public Dictionary<string, string> Config;
    }

    public sealed class NativeAddScore
    {
        public uint BoardKey, Score;
    }

    public sealed class NativeScore
    {
        public uint AccountId, Position, ScoreValue;
    }

    public sealed class NativeBoard
    {
        public uint BoardKey;
        public NativeArray Scores;
    }

    public sealed class NativeScoresResponse
    {
        public NativeArray Boards;
    }

    /// <summary>One score request: the player's own row, or a range of positions (0-based From, Count).</summary>
    public sealed class NativeScoreRequest
    {
        public byte RequestId;
        public bool PlayerOnly;
        public int From, Count;
        public int[] BoardKeys;
    }

    public sealed class NativeScoreRequests
    {
        public readonly List<NativeScoreRequest> Requests = new List<NativeScoreRequest>();
    }

    public sealed class NativePlayerMap
    {
        public readonly Dictionary<uint, NativePlayer> Players = new Dictionary<uint, NativePlayer>();
    }

    public sealed class NativeConfig
    {
    }

    public sealed class NativeEvent
    {
    }

    public sealed class NativeStrings
    {
        public string[] Strings;
    }
}
