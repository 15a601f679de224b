// Stand-in for the game's SWIM server behind the social SDK: players, networks, friends, profiles, scores, tournaments, messages and redis (no configs or events are set), kept in memory for the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Swim.Social.Internal
{
    public static class GameServer
    {
        public sealed class Player
        {
            public uint AccountId;
            public string Name = string.Empty, CustomData = string.Empty, Package;
            public readonly List<NativeNetwork> Networks = new List<NativeNetwork>();
            public readonly HashSet<uint> Friends = new HashSet<uint>();
            public readonly List<NativeMessage> Inbox = new List<NativeMessage>();
            /// <summary>Non-durable messages waiting to be pushed to the player's live session.</summary>
            public readonly List<NativeMessage> Live = new List<NativeMessage>();
            public int FetchedMessages;
            /// <summary>Device holding the player's session; another device checking in takes it over.</summary>
            public int SessionDevice;
        }

        /// <summary>
        /// A tournament runs from StartTime until EndTime in rounds of RoomTimeSpan seconds. In each round a
        /// player who joins is put in that round's room for the league, which has its own board.
        /// </summary>
        public sealed class Tournament
        {
            public int Id;
            public long StartTime, RoomTimeSpan, EndTime;
            public int[] Leagues;
            public Dictionary<string, string> Config;
            public readonly List<Room> Rooms = new List<Room>();

            public long Round(long Time) { return RoomTimeSpan <= 0 ? 0 : (Time - StartTime) / RoomTimeSpan; }
            public bool Running(long Time) { return Time >= StartTime && Time < EndTime; }
        }

        public sealed class Room
        {
            public int RoomId, LeagueId;
            public long Round, EndTime;
            public uint BoardKey;
            public bool Closed;
            public readonly HashSet<uint> Players = new HashSet<uint>();
        }

        sealed class Entry
        {
            public uint Score;
            public long Sequence;
        }

        static readonly Dictionary<uint, Player> players = new Dictionary<uint, Player>();
        static readonly Dictionary<string, uint> deviceAccounts = new Dictionary<string, uint>();
        static readonly Dictionary<string, int> deviceIds = new Dictionary<string, int>();
        static readonly Dictionary<uint, Dictionary<uint, Entry>> boards = new Dictionary<uint, Dictionary<uint, Entry>>();
        static readonly List<Tournament> tournaments = new List<Tournament>();
        static readonly Dictionary<int, Dictionary<string, object>> redis = new Dictionary<int, Dictionary<string, object>>();
        static uint nextAccountId, nextBoardKey;
        static int nextRoomId, nextTournamentId;
        static long scoreSequence;

        #region Stand-in switches (host and tests)
        /// <summary>False makes every connection attempt fail, as an unreachable server would.</summary>
        public static bool Reachable = true;
        /// <summary>Shifts the server clock, so tests can move past a tournament's end.</summary>
        public static long TimeOffsetSeconds;

        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + TimeOffsetSeconds; } }

        static GameServer() { Clear(); }

        /// <summary>Stand-in only: empties the server and drops the plugin's connection, for tests.</summary>
        public static void Reset()
        {
            Clear();
            NativePlugin.Reset();
        }

        static void Clear()
        {
            players.Clear(); deviceAccounts.Clear(); deviceIds.Clear(); boards.Clear(); tournaments.Clear();
            redis.Clear();
            nextAccountId = 1; nextBoardKey = 100000; nextRoomId = 1; nextTournamentId = 1; scoreSequence = 0;
            Reachable = true;
            TimeOffsetSeconds = 0;
        }

        public static Player CreatePlayer(string Name)
        {
            var P = new Player { AccountId = nextAccountId++, Name = Name ?? string.Empty };
            players[P.AccountId] = P;
            return P;
        }

        public static Player FindPlayer(uint AccountId)
        {
            Player P;
            return players.TryGetValue(AccountId, out P) ? P : null;
        }

        /// <summary>Another device checks in to the account, taking its session over.</summary>
        public static void CheckInFromAnotherDevice(uint AccountId, string DeviceKey)
        {
            var P = FindPlayer(AccountId);
            if (P != null) P.SessionDevice = DeviceId(DeviceKey);
        }

        /// <summary>Adds a tournament; with no EndTime (0) it runs round after round for good.</summary>
        public static int AddTournament(long StartTime, long RoomTimeSpan, int[] Leagues, IDictionary<string, string> Config, long EndTime = 0)
        {
            var T = new Tournament
            {
                Id = nextTournamentId++, StartTime = StartTime, RoomTimeSpan = RoomTimeSpan, EndTime = EndTime > 0 ? EndTime : long.MaxValue,
                Leagues = Leagues ?? new int[0], Config = Config == null ? new Dictionary<string, string>() : new Dictionary<string, string>(Config)
            };
            tournaments.Add(T);
            return T.Id;
        }

        public static IEnumerable<Tournament> Tournaments { get { return tournaments; } }

        /// <summary>A message from the server itself (sender 0), as the game's back office sends.</summary>
        public static void PostMessage(uint AccountId, string Topic, string Body, bool IsDurable)
        {
            Deliver(0, AccountId, new NativeMessage { Topic = Topic, Body = Body, IsDurable = IsDurable });
        }
        #endregion

        #region Accounts
        internal static int DeviceId(string DeviceKey)
        {
            int Id;
            if (!deviceIds.TryGetValue(DeviceKey, out Id))
                deviceIds[DeviceKey] = Id = deviceIds.Count + 1;
            return Id;
        }

        internal static Player FindByNetwork(byte NetworkType, string NetworkId)
        {
            return players.Values.FirstOrDefault(P => P.Networks.Any(N => N.NetworkType == NetworkType && N.NetworkId == NetworkId));
        }

        /// <summary>Device check-in: the account last used on the device, or a new one.</summary>
        internal static Player CheckInDevice(string DeviceKey, string UserName)
        {
            uint Id;
            var P = deviceAccounts.TryGetValue(DeviceKey, out Id) ? FindPlayer(Id) : null;
            if (P == null)
                P = CreatePlayer(UserName);
            return Bind(P, DeviceKey);
        }

        /// <summary>Network check-in: the account owning the network, or a new account holding it.</summary>
        internal static Player CheckInNetwork(string DeviceKey, byte NetworkType, string NetworkId, string UserName)
        {
            var P = FindByNetwork(NetworkType, NetworkId);
            if (P == null)
            {
                P = CreatePlayer(UserName);
                P.Networks.Add(new NativeNetwork { NetworkType = NetworkType, NetworkId = NetworkId });
            }
            return Bind(P, DeviceKey);
        }

        static Player Bind(Player P, string DeviceKey)
        {
            deviceAccounts[DeviceKey] = P.AccountId;
            P.SessionDevice = DeviceId(DeviceKey);
            return P;
        }

        internal static NativePlayer Snapshot(Player P)
        {
            return new NativePlayer { AccountId = P.AccountId, PlayerName = P.Name };
        }

        internal enum AddNetworkResult { Complete, Duplicate, Conflict }

        internal static AddNetworkResult AddNetwork(Player P, byte NetworkType, string NetworkId, bool ForceAdd, bool ForceReplace, out Player Owner)
        {
            Owner = FindByNetwork(NetworkType, NetworkId);
            if (Owner == P)
                return AddNetworkResult.Complete;
            if (Owner != null && !ForceAdd)
                return AddNetworkResult.Conflict;
            if (P.Networks.Any(N => N.NetworkType == NetworkType) && !ForceReplace)
                return AddNetworkResult.Duplicate;
            if (Owner != null)
                Owner.Networks.RemoveAll(N => N.NetworkType == NetworkType && N.NetworkId == NetworkId);
            P.Networks.RemoveAll(N => N.NetworkType == NetworkType);
            P.Networks.Add(new NativeNetwork { NetworkType = NetworkType, NetworkId = NetworkId });
            return AddNetworkResult.Complete;
        }
        #endregion

        #region Messages
        internal static void Deliver(uint From, uint To, NativeMessage Message)
        {
            var P = FindPlayer(To);
            if (P == null) return;
            var Copy = new NativeMessage { SenderId = From, Topic = Message.Topic, Body = Message.Body, IsDurable = Message.IsDurable, Time = Now };
            if (Copy.IsDurable) P.Inbox.Add(Copy);
            else P.Live.Add(Copy);
        }
        #endregion

        #region Scores
        static Dictionary<uint, Entry> Board(uint BoardKey)
        {
            Dictionary<uint, Entry> B;
            if (!boards.TryGetValue(BoardKey, out B))
                boards[BoardKey] = B = new Dictionary<uint, Entry>();
            return B;
        }

        /// <summary>Adds to or sets the player's score on a board and returns the score it now holds.</summary>
        internal static uint PutScore(uint AccountId, uint BoardKey, uint Score, bool Add)
        {
            var B = Board(BoardKey);
            Entry E;
            if (!B.TryGetValue(AccountId, out E))
                B[AccountId] = E = new Entry();
            uint Value = Add ? unchecked(E.Score + Score) : Score;
            if (Value != E.Score || E.Sequence == 0)
                E.Sequence = ++scoreSequence;
            E.Score = Value;
            return Value;
        }

        /// <summary>The board's rows by rank: higher score first, the earlier of equal scores first; positions from 0.</summary>
        internal static List<NativeScore> Ranking(uint BoardKey)
        {
            Dictionary<uint, Entry> B;
            if (!boards.TryGetValue(BoardKey, out B))
                return new List<NativeScore>();
            return B.OrderByDescending(KV => KV.Value.Score).ThenBy(KV => KV.Value.Sequence)
                .Select((KV, Index) => new NativeScore { AccountId = KV.Key, Position = (uint)Index, ScoreValue = KV.Value.Score })
                .ToList();
        }
        #endregion

        #region Tournaments
        internal static Tournament FindTournament(int Id)
        {
            return tournaments.FirstOrDefault(T => T.Id == Id);
        }

        /// <summary>The player's room in the tournament's current round, or null.</summary>
        internal static Room RoomOf(Tournament T, uint AccountId)
        {
            long Round = T.Round(Now);
            return T.Rooms.FirstOrDefault(R => R.Round == Round && R.Players.Contains(AccountId));
        }

        /// <summary>Puts the player in the current round's room for the league.</summary>
        internal static Room Join(Tournament T, int LeagueId, uint AccountId)
        {
            var Current = RoomOf(T, AccountId);
            if (Current != null)
                return Current;
            long Round = T.Round(Now);
            var R = T.Rooms.FirstOrDefault(X => X.Round == Round && X.LeagueId == LeagueId);
            if (R == null)
            {
                long End = T.RoomTimeSpan <= 0 ? T.EndTime : Math.Min(T.EndTime, T.StartTime + (Round + 1) * T.RoomTimeSpan);
                R = new Room { RoomId = nextRoomId++, LeagueId = LeagueId, Round = Round, EndTime = End, BoardKey = nextBoardKey++ };
                T.Rooms.Add(R);
            }
            R.Players.Add(AccountId);
            return R;
        }

        internal static NativeTournament Snapshot(Tournament T, uint AccountId)
        {
            var R = RoomOf(T, AccountId);
            return new NativeTournament
            {
                Id = T.Id, StartTime = T.StartTime, RoomTimeSpan = T.RoomTimeSpan, LeagueIds = (int[])T.Leagues.Clone(),
                Config = new Dictionary<string, string>(T.Config),
                BoardId = R == null ? -1 : (int)R.BoardKey, RoomId = R == null ? -1 : R.RoomId
            };
        }

        /// <summary>
        /// Closes the rooms whose round is over: every player with a score there gets a durable
        /// "control:tournament-end" message with the result (tid, n name, lid league, sv score, bp 0-based position,
        /// ret room end time, tcfg from the tournament's eventLevel/eventType config).
        /// </summary>
        internal static void Update()
        {
            long Time = Now;
            foreach (var T in tournaments)
            {
                foreach (var R in T.Rooms)
                {
                    if (R.Closed || Time < R.EndTime) continue;
                    R.Closed = true;
                    string Level, Type, Name;
                    int EventLevel;
                    T.Config.TryGetValue("eventLevel", out Level);
                    T.Config.TryGetValue("eventType", out Type);
                    T.Config.TryGetValue("name", out Name);
                    int.TryParse(Level, out EventLevel);
                    foreach (var Row in Ranking(R.BoardKey))
                    {
                        if (!R.Players.Contains(Row.AccountId)) continue;
                        var Body = new Dictionary<string, object>
                        {
                            { "tid", T.Id }, { "n", Name ?? T.Id.ToString() }, { "lid", R.LeagueId }, { "sv", Row.ScoreValue },
                            { "bp", Row.Position }, { "ret", R.EndTime },
                            { "tcfg", new Dictionary<string, object> { { "eventLevel", EventLevel }, { "eventType", Type ?? string.Empty } } }
                        };
                        PostMessage(Row.AccountId, "control:tournament-end", JsonSerializer.Serialize(Body), true);
                    }
                }
            }
        }
        #endregion

        #region Configs, events, redis
        /// <summary>No configs are set on this server: every name asked for is unknown.</summary>
        internal static IEnumerable<NativeConfig> Configs(string[] Names) { return Enumerable.Empty<NativeConfig>(); }

        /// <summary>No events are scheduled on this server.</summary>
        internal static IEnumerable<NativeEvent> Events(long EndTime) { return Enumerable.Empty<NativeEvent>(); }

        /// <summary>The few redis commands the game sends; an unknown command or a wrong type answers error code 1.</summary>
        internal static string[] Redis(int RedisId, string Command, string Key, string[] Arguments, out int ErrorCode)
        {
            Dictionary<string, object> Db;
            if (!redis.TryGetValue(RedisId, out Db))
                redis[RedisId] = Db = new Dictionary<string, object>();
            object Value;
            Db.TryGetValue(Key, out Value);
            var Hash = Value as Dictionary<string, string>;
            ErrorCode = 0;
            string Arg0 = Arguments.Length > 0 ? Arguments[0] : string.Empty;
            switch ((Command ?? string.Empty).ToUpperInvariant())
            {
                case "SET":
                    Db[Key] = Arg0;
                    return new[] { "OK" };
                case "GET":
                    if (Value is string) return new[] { (string)Value };
                    if (Value == null) return new string[0];
                    break;
                case "DEL":
                    return new[] { Db.Remove(Key) ? "1" : "0" };
                case "HSET":
                case "HINCRBY":
                case "HGET":
                case "HGETALL":
                    if (Value != null && Hash == null) break;
                    if (Hash == null) Hash = new Dictionary<string, string>();
                    string Field = Arg0, Old;
                    Hash.TryGetValue(Field, out Old);
                    if (Command.ToUpperInvariant() == "HGETALL")
                        // The whole hash as one map string, "{field=value, ...}", the form the game parses.
                        return new[] { "{" + string.Join(", ", Hash.Select(KV => KV.Key + "=" + KV.Value)) + "}" };
                    if (Command.ToUpperInvariant() == "HGET")
                        return Old == null ? new string[0] : new[] { Old };
                    if (Arguments.Length < 2) break;
                    long Old64 = 0, By;
                    if (Command.ToUpperInvariant() == "HINCRBY")
                    {
                        if ((Old != null && !long.TryParse(Old, out Old64)) || !long.TryParse(Arguments[1], out By)) break;
                        Hash[Field] = (Old64 + By).ToString();
                    }
                    else
                        Hash[Field] = Arguments[1];
                    Db[Key] = Hash;
                    return new[] { Command.ToUpperInvariant() == "HSET" ? (Old == null ? "1" : "0") : Hash[Field] };
            }
            ErrorCode = 1;
            return new string[0];
        }
        #endregion
    }
}
