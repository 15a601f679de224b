// Stand-in for the SWIM social SDK native plugin's check-in, friends and player profile functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Swim.Social.Internal
{
    public static class NativeCheckInFunctions
    {
        public delegate void OnAddNetworkCompleteDelegate(uint AskID, string Label, bool Succeded);
        public delegate void OnAddNetworkFailedDuplicateDelegate(uint AskID, string Label, byte NetworkType, bool Succeded);
        public delegate void OnAddNetworkFailedConflictDelegate(uint AskID, string Label, IntPtr ConflictedPlayer, bool Succeded);
        public delegate void OnRemoveNetworkCompleteDelegate(uint AskID, string Label, bool Succeded);
        public delegate void OnSetStateCompleteDelegate(uint AskID, string Label, bool Succeded);

        public static void CheckIn(string WithUserName)
        {
            NativePlugin.RequestCheckIn(() => NativePlugin.CheckInDevice(WithUserName));
        }

        public static void CheckInWithNetwork(byte NetworkType, string NetworkId, string WithUserName)
        {
            NativePlugin.RequestCheckIn(() => NativePlugin.CheckInNetwork(NetworkType, NetworkId, WithUserName));
        }

        public static void SetupAutoCheckIn(byte NetworkType, string NetworkId) { NativePlugin.SetAutoCheckIn(NetworkType, NetworkId); }
        public static void DisableAutoCheckIn() { NativePlugin.SetAutoCheckIn(0, string.Empty); }
        public static void CheckOut() { NativePlugin.CheckOut(); }

        /// <summary>The checked-in account's networks, as an array the caller owns.</summary>
        public static IntPtr GetNetworks()
        {
            var Me = NativePlugin.Player;
            var List = Me == null ? new List<object>()
                : Me.Networks.Select(N => (object)new NativeNetwork { NetworkType = N.NetworkType, NetworkId = N.NetworkId }).ToList();
            return NativeHeap.Array(List);
        }

        /// <summary>
        /// A network owned by another account is a conflict unless ForceAdd takes it over; a second network of a
        /// type the account already has is a duplicate unless ForceReplace replaces it.
        /// </summary>
        public static void AddNetwork(uint AskID, byte NetworkType, string NetworkID, bool ForceAdd, bool ForceReplace,
            OnAddNetworkCompleteDelegate OnComplete, OnAddNetworkFailedDuplicateDelegate OnDuplicate, OnAddNetworkFailedConflictDelegate OnConflict)
        {
            NativePlugin.Ask(Ok =>
            {
                if (!Ok || string.IsNullOrEmpty(NetworkID))
                {
                    OnComplete(AskID, string.Empty, false);
                    return;
                }
                GameServer.Player Owner;
                var Me = NativePlugin.Player;
                switch (GameServer.AddNetwork(Me, NetworkType, NetworkID, ForceAdd, ForceReplace, out Owner))
                {
                    case GameServer.AddNetworkResult.Conflict:
                        OnConflict(AskID, string.Empty, NativeHeap.Alloc(GameServer.Snapshot(Owner)), false);
                        break;
                    case GameServer.AddNetworkResult.Duplicate:
                        OnDuplicate(AskID, string.Empty, NetworkType, false);
                        break;
                    default:
                        OnComplete(AskID, string.Empty, true);
                        break;
                }
            });
        }

        public static void RemoveNetwork(uint AskID, int NetworkType, string NetworkID, OnRemoveNetworkCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                bool Removed = Ok && NativePlugin.Player.Networks.RemoveAll(N => N.NetworkType == NetworkType && N.NetworkId == NetworkID) > 0;
                Callback(AskID, string.Empty, Removed);
            });
        }

        public static void SetState(uint AskID, string Label, OnSetStateCompleteDelegate Callback, string NewState)
        {
            NativePlugin.Ask(Ok => Callback(AskID, Label, Ok));
        }
    }

    public static class NativeFriendsFunctions
    {
        public delegate void OnFriendBecameOnlineCompleteDelegate(string Label, int AccountID, bool Succeded);
        public delegate void OnFriendBecameOfflineCompleteDelegate(string Label, int AccountID, bool Succeded);
        public delegate void OnFriendStateModifiedCompleteDelegate(string Label, int AccountID, string NewState, bool Succeded);
        public delegate void OnAddFriendsCompleteDelegate(uint AskID, string Label, IntPtr FriendsArray, bool Succeded);
        public delegate void OnGetFriendsCompleteDelegate(uint AskID, string Label, IntPtr FriendsArray, bool Succeded);
        public delegate void OnRemoveFriendsCompleteDelegate(uint AskID, string Label, bool Succeded);

        // Friends' presence comes only from other clients, which this in-process server never has; the
        // listeners are kept as registered.
        public static void RegisterFriendBecameOnline(string Label, OnFriendBecameOnlineCompleteDelegate Callback) { NativePlugin.FriendListeners.Add(Callback); }
        public static void RegisterFriendBecameOffline(string Label, OnFriendBecameOfflineCompleteDelegate Callback) { NativePlugin.FriendListeners.Add(Callback); }
        public static void RegisterFriendStateModified(string Label, OnFriendStateModifiedCompleteDelegate Callback) { NativePlugin.FriendListeners.Add(Callback); }

        /// <summary>Befriends the given accounts and the owners of the given networks; answers the friends added.</summary>
        public static void AddFriends(uint AskID, string Label, OnAddFriendsCompleteDelegate Callback, int[] AccountIDs, int Count, IntPtr Networks)
        {
            var Found = NativePlayerProfileFunctions.FindPlayers(AccountIDs, Count, Networks);
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var Me = NativePlugin.Player;
                var Added = new List<object>();
                foreach (var P in Found.Where(P => P != null && P != Me).Distinct())
                {
                    Me.Friends.Add(P.AccountId);
                    P.Friends.Add(Me.AccountId);
                    Added.Add(GameServer.Snapshot(P));
                }
                Callback(AskID, Label, NativeHeap.Array(Added), true);
            });
        }

        public static void GetFriends(uint AskID, string Label, OnGetFriendsCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var Me = NativePlugin.Player;
                var Friends = Me.Friends.Select(GameServer.FindPlayer).Where(P => P != null).Select(P => (object)GameServer.Snapshot(P));
                Callback(AskID, Label, NativeHeap.Array(Friends), true);
            });
        }

        public static void RemoveFriends(uint AskID, string Label, OnRemoveFriendsCompleteDelegate Callback, int[] AccountIDs, int Count)
        {
            var Ids = AccountIDs.Take(Count).Select(Id => (uint)Id).ToList();
            NativePlugin.Ask(Ok =>
            {
                if (Ok)
                {
                    var Me = NativePlugin.Player;
                    foreach (var Id in Ids)
                    {
                        Me.Friends.Remove(Id);
                        var P = GameServer.FindPlayer(Id);
                        if (P != null) P.Friends.Remove(Me.AccountId);
                    }
                }
                Callback(AskID, Label, Ok);
            });
        }
    }

    public static class NativePlayerProfileFunctions
    {
        public delegate void OnGetPackagesCompleteDelegate(uint AskID, string Label, IntPtr PackageDataArray, bool Succeded);
        public delegate void OnGetPlayerDataCompleteDelegate(uint AskID, string Label, IntPtr PlayerDataArray, bool Succeded);
        public delegate void OnSendPackageCompleteDelegate(uint AskID, string Label, bool Succeded);
        public delegate void OnSetCustomDataCompleteDelegate(uint AskID, string Label, bool Succeded);
        public delegate void OnSetNameCompleteDelegate(uint AskID, string Label, bool Succeded);

        static IntPtr customData;

        public static void GetPackage(uint AskID, string Label, OnGetPackagesCompleteDelegate Callback, int AccountID)
        {
            GetPackages(AskID, Label, Callback, new[] { AccountID }, 1);
        }

        /// <summary>Answers the packages stored for the accounts; accounts without one are left out.</summary>
        public static void GetPackages(uint AskID, string Label, OnGetPackagesCompleteDelegate Callback, int[] AccountIDs, int Count)
        {
            var Ids = AccountIDs.Take(Count).ToList();
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var Packages = Ids.Select(Id => GameServer.FindPlayer((uint)Id)).Where(P => P != null && P.Package != null)
                    .Select(P => (object)new NativePackage { AccountId = (int)P.AccountId, Package = P.Package });
                Callback(AskID, Label, NativeHeap.Array(Packages), true);
            });
        }

        /// <summary>The players of the given accounts and networks, looked up when enumerated (the arguments are read now).</summary>
        internal static IEnumerable<GameServer.Player> FindPlayers(int[] AccountIDs, int Count, IntPtr Networks)
        {
            var Ids = AccountIDs.Take(Count).Select(Id => (uint)Id).ToList();
            var NetworkList = NativeHeap.Get<NativeArray>(Networks);
            var Wanted = NetworkList == null ? new List<NativeNetwork>() : NetworkList.Items.OfType<NativeNetwork>().ToList();
            return Ids.Select(GameServer.FindPlayer).Concat(Wanted.Select(N => GameServer.FindByNetwork(N.NetworkType, N.NetworkId)));
        }

        public static void GetPlayerData(uint AskID, string Label, OnGetPlayerDataCompleteDelegate Callback, int[] AccountIDs, int Count, IntPtr Networks)
        {
            var Found = FindPlayers(AccountIDs, Count, Networks);
            NativePlugin.Ask(Ok =>
            {
                if (!Ok) { Callback(AskID, Label, IntPtr.Zero, false); return; }
                var Data = Found.Where(P => P != null).Distinct().Select(P => (object)GameServer.Snapshot(P));
                Callback(AskID, Label, NativeHeap.Array(Data), true);
            });
        }

        public static void SendPackage(uint AskID, string Label, OnSendPackageCompleteDelegate Callback, string SerializedData)
        {
            NativePlugin.Ask(Ok =>
            {
                if (Ok) NativePlugin.Player.Package = SerializedData ?? string.Empty;
                Callback(AskID, Label, Ok);
            });
        }

        public static void SetCustomData(uint AskID, string SerializedData, OnSetCustomDataCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                if (Ok) NativePlugin.Player.CustomData = NativePlugin.CustomData = SerializedData ?? string.Empty;
                Callback(AskID, string.Empty, Ok);
            });
        }

        public static void SetUserName(uint AskID, string NewName, OnSetNameCompleteDelegate Callback)
        {
            NativePlugin.Ask(Ok =>
            {
                if (Ok) NativePlugin.Player.Name = NativePlugin.UserName = NewName ?? string.Empty;
                Callback(AskID, string.Empty, Ok);
            });
        }

        /// <summary>The checked-in player's custom data as the session holds it.</summary>
        public static IntPtr GetCustomData()
        {
            return NativeHeap.Ansi(ref customData, NativePlugin.AccountId == 0 ? string.Empty : NativePlugin.CustomData);
        }
    }
}
