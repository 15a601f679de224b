// Stand-in for the SWIM social SDK native plugin's score and tournament functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Swim.Social.Internal
{
    public static class NativeScoreAndTournamentFunctions
    {
        public delegate void AddOrSetScoreCompleteDelegate(uint AskID, string Label, IntPtr ScoreDataArray, bool Succeded);
        public delegate void GetScoreCompleteDelegate(uint AskID, string Label, IntPtr PlayersMap, IntPtr GetScoresResponseArray, bool Succeded);
        public delegate void GetTournamentDelegate(uint AskID, string Label, IntPtr Tournament, bool Succeded);
        public delegate void JoinTournamentDelegate(uint AskID, string Label, IntPtr Tournament, bool Succeded);
        public delegate void ListTournamentsDelegate(uint AskID, string Label, IntPtr Tournaments, bool Succeded);
        public delegate void GetPlayerTournamentsDelegate(uint AskID, string Label, IntPtr Tournaments, bool Succeded);
        public delegate void ListFutureTournamentsDelegate(uint AskID, string Label, IntPtr Tournaments, bool Succeded);

        public static void AddScores(uint AskID, string Label, AddOrSetScoreCompleteDelegate Callback, IntPtr Scores)
        {
            PutScores(AskID, Label, Callback, Scores, true);
        }

        public static void SetScores(uint AskID, string Label, AddOrSetScoreCompleteDelegate Callback, IntPtr Scores)
        {
            PutScores(AskID, Label, Callback, Scores, false);
        }

        public static void AddScore(uint AskID, string Label, AddOrSetScoreCompleteDelegate Callback, uint BoardKey, uint Score)
        {
            PutScores(AskID, Label, Callback, new[] { new NativeAddScore { BoardKey = BoardKey, Score = Score } }, true);
        }

        public static void SetScore(uint AskID, string Label, AddOrSetScoreCompleteDelegate Callback, uint BoardKey, uint Score)
        {
            PutScores(AskID, Label, Callback, new[] { new NativeAddScore { BoardKey = BoardKey, Score = Score } }, false);
        }

        static void PutScores(uint AskID, string Label, AddOrSetScoreCompleteDelegate Callback, IntPtr Scores, bool Add)
        {
            var List = NativeHeap.Get<NativeArray>(Scores);
            var Copy = List == null ? new NativeAddScore[0]
                : List.Items.OfType<NativeAddScore>().Select(S => new NativeAddScore { BoardKey = S.BoardKey, Score = S.Score }).ToArray();
            PutScores(AskID, Label, Callback, Copy, Add);
        }

        /// <summary>Answers each board with the score the player now holds there.</summary>
        static void PutScores(uint AskID, string Label, AddOrSetScoreCompleteDelegate Callback, NativeAddScore[] Scores, bool Add)
        {
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var Result = Scores.Select(S => (object)new NativeAddScore
                {
                    BoardKey = S.BoardKey, Score = GameServer.PutScore(NativePlugin.AccountId, S.BoardKey, S.Score, Add)
                });
                Callback(AskID, Label, NativeHeap.Array(Result.ToList()), true);
            });
        }

        /// <summary>
        /// One response per request, each with the requested boards: the player's own row, or the rows at
        /// positions From..From+Count-1. The players map names every account in the rows.
        /// </summary>
        public static void GetScores(uint AskID, string Label, GetScoreCompleteDelegate Callback, IntPtr RequestCollection)
        {
            var Collection = NativeHeap.Get<NativeScoreRequests>(RequestCollection);
            var Requests = Collection == null ? new List<NativeScoreRequest>() : Collection.Requests.ToList();
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, IntPtr.Zero, false); return; }
                var Map = new NativePlayerMap();
                var Responses = new List<object>();
                foreach (var R in Requests)
                {
                    var Boards = new List<object>();
                    foreach (var Key in R.BoardKeys ?? new int[0])
                    {
                        var Rows = GameServer.Ranking((uint)Key);
                        var Picked = R.PlayerOnly ? Rows.Where(S => S.AccountId == NativePlugin.AccountId)
                                                  : Rows.Skip(Math.Max(0, R.From)).Take(Math.Max(0, R.Count));
                        var List = Picked.ToList();
                        foreach (var S in List)
                        {
                            var P = GameServer.FindPlayer(S.AccountId);
                            if (P != null) Map.Players[S.AccountId] = GameServer.Snapshot(P);
                        }
                        Boards.Add(new NativeBoard { BoardKey = (uint)Key, Scores = new NativeArray(List) });
                    }
                    Responses.Add(new NativeScoresResponse { Boards = new NativeArray(Boards) });
                }
                Callback(AskID, Label, NativeHeap.Alloc(Map), NativeHeap.Array(Responses), true);
            });
        }

        public static void GetTournament(uint AskID, string Label, GetTournamentDelegate Callback, int TournamentID)
        {
            NativePlugin.Ask(Ok =>
            {
                var T = Ok ? GameServer.FindTournament(TournamentID) : null;
                Callback(AskID, Label, T == null ? IntPtr.Zero : NativeHeap.Alloc(GameServer.Snapshot(T, NativePlugin.AccountId)), T != null);
            });
        }

        /// <summary>Joining needs a running tournament and, when it has leagues, one of them.</summary>
        public static void JoinTournament(uint AskID, string Label, JoinTournamentDelegate Callback, int TournamentID, int LeagueID)
        {
            NativePlugin.Ask(Ok =>
            {
                var T = Ok ? GameServer.FindTournament(TournamentID) : null;
                if (T == null || !T.Running(GameServer.Now) || (T.Leagues.Length > 0 && !T.Leagues.Contains(LeagueID)))
                {
                    Callback(AskID, Label, IntPtr.Zero, false);
                    return;
                }
                GameServer.Join(T, LeagueID, NativePlugin.AccountId);
                Callback(AskID, Label, NativeHeap.Alloc(GameServer.Snapshot(T, NativePlugin.AccountId)), true);
            });
        }

        /// <summary>The tournaments running now.</summary>
        public static void ListTournaments(uint AskID, string Label, ListTournamentsDelegate Callback)
        {
            Answer(AskID, Label, (A, L, P, S) => Callback(A, L, P, S), Now => GameServer.Tournaments.Where(T => T.Running(Now)));
        }

        /// <summary>The tournaments the player has joined in their current round.</summary>
        public static void GetPlayerTournaments(uint AskID, string Label, GetPlayerTournamentsDelegate Callback)
        {
            Answer(AskID, Label, (A, L, P, S) => Callback(A, L, P, S),
                Now => GameServer.Tournaments.Where(T => GameServer.RoomOf(T, NativePlugin.AccountId) != null));
        }

        /// <summary>The next Amount tournaments that have not started yet, soonest first.</summary>
        public static void ListFutureTournaments(uint AskID, string Label, ListFutureTournamentsDelegate Callback, int Amount)
        {
            Answer(AskID, Label, (A, L, P, S) => Callback(A, L, P, S),
                Now => GameServer.Tournaments.Where(T => T.StartTime > Now).OrderBy(T => T.StartTime).Take(Math.Max(0, Amount)));
        }

        static void Answer(uint AskID, string Label, Action<uint, string, IntPtr, bool> Callback, Func<long, IEnumerable<GameServer.Tournament>> Pick)
        {
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var List = Pick(GameServer.Now).Select(T => (object)GameServer.Snapshot(T, NativePlugin.AccountId)).ToList();
                Callback(AskID, Label, NativeHeap.Array(List), true);
            });
        }
    }
}
