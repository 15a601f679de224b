// Stand-in for the SWIM social SDK's native core: the connection with its states, the session, the queued asks and the log, advanced by Tick.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Swim.Social.Internal
{
    /// <summary>
    /// Numbers shared with the SDK's EConnectionState, ESocialEvent, EErrorType and ESCLogLevel.
    /// </summary>
    internal static class Codes
    {
        public const int Disconnected = 0, Connecting = 1, WaitingForQuickReconnect = 2, QuickReconnecting = 3,
            WaitingForReconnect = 4, WaitingForRenewingCredentials = 5, RenewingCredentials = 6, Reconnecting = 7,
            WaitingForManualReconnect = 8, Connected = 9, CheckedIn = 10;

        public static readonly string[] StateNames = { "Disconnected", "Connecting", "WaitingForQuickReconnect", "QuickReconnecting",
            "WaitingForReconnect", "WaitingForRenewingCredentials", "RenewingCredentials", "Reconnecting", "WaitingForManualReconnect",
            "Connected", "CheckedIn" };

        public const int CheckInComplete = 0, CheckInFailed = 1;

        public const int NoError = 0, CheckInFromAnotherDevice = 3;

        public const int LogError = 1, LogWarning = 2, LogInfo = 3;
    }

    internal static class NativePlugin
    {
        const int QuickReconnects = 2, MaxReconnects = 3;
        const float QuickReconnectWait = 1f, ReconnectWait = 2f, RenewWait = 0.5f;

        public static NativeSettings Settings;
        public static NativeCoreFunctions.ConnectionStateChangedDelegate OnState;
        public static NativeCoreFunctions.SocialEventDelegate OnEvent;
        public static NativeCoreFunctions.ErrorCheckInFromAnotherDeviceDelegate OnAnotherDevice;
        public static NativeMessageFunctions.OnGetMessagesListenerCompleteDelegate OnMessage;
        public static NativeLogFunctions.LogDelegate OnLog;
        public static readonly List<Delegate> FriendListeners = new List<Delegate>();
        public static int LogLevel;

        public static int State;
        public static int CriticalError;
        public static bool TimeActual;
        /// <summary>The checked-in account, or 0.</summary>
        public static uint AccountId;
        public static string UserName = string.Empty, CustomData = string.Empty;
        public static int DeviceId;
        public static float Wait, ConnectingTime;
        public static int QuickLeft, ReconnectAttempts;
        static bool started, checkInAfterConnection, background, changedThisTick;
        /// <summary>The check-in to run once connected: set by Start, CheckIn calls and session renewal.</summary>
        static Action pendingCheckIn;
        static byte autoNetworkType;
        static string autoNetworkId = string.Empty;

        /// <summary>A call waiting for the next Tick: a plain action, or an ask that needs a session.</summary>
        sealed class Job
        {
            public Action Action;
            public Action<bool> Ask;
        }

        static List<Job> jobs = new List<Job>();
        static readonly Queue<string> logs = new Queue<string>();

        public static void Reset()
        {
            Settings = null; OnState = null; OnEvent = null; OnAnotherDevice = null;
            OnMessage = null; OnLog = null; FriendListeners.Clear(); LogLevel = 0;
            State = Codes.Disconnected; CriticalError = Codes.NoError; TimeActual = false; AccountId = 0;
            UserName = string.Empty; CustomData = string.Empty; DeviceId = 0; Wait = ConnectingTime = 0;
            QuickLeft = QuickReconnects; ReconnectAttempts = 0; started = checkInAfterConnection = background = false;
            pendingCheckIn = null; autoNetworkType = 0; autoNetworkId = string.Empty;
            jobs = new List<Job>(); logs.Clear();
        }

        public static bool IsSetup { get { return Settings != null; } }
        static string deviceKey, deviceKeyFolder;

        /// <summary>
        /// The game's UDID, or else the id the library made at its first start and keeps in the app's storage:
        /// the same for every start from one profile folder, another for another folder (another device).
        /// </summary>
        public static string DeviceKey
        {
            get
            {
                if (Settings != null && !string.IsNullOrEmpty(Settings.UDID)) return Settings.UDID;
                string Folder = Application.persistentDataPath;
                if (deviceKeyFolder != Folder)
                {
                    string File = System.IO.Path.Combine(Folder, "swim_device_id");
                    deviceKey = System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File).Trim() : string.Empty;
                    if (deviceKey.Length == 0)
                        System.IO.File.WriteAllText(File, deviceKey = Guid.NewGuid().ToString("N"));
                    deviceKeyFolder = Folder;
                }
                return deviceKey;
            }
        }
        public static GameServer.Player Player { get { return GameServer.FindPlayer(AccountId); } }

        public static string CountryCode
        {
            get { return State >= Codes.Connected ? RegionCode() : string.Empty; }
        }

        static string RegionCode()
        {
            // The server places the player by the machine's region; the invariant region ("IV") places nowhere.
            try
            {
                var Code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                return Code == "IV" ? string.Empty : Code;
            }
            catch (ArgumentException) { return string.Empty; }
        }

        public static void Log(int Level, string Line)
        {
            if (LogLevel > 0 && Level <= LogLevel)
                logs.Enqueue("[SWIM] " + Line);
        }

        public static void DrainLogs()
        {
            while (logs.Count > 0)
            {
                var Line = logs.Dequeue();
                if (OnLog != null) OnLog(Line);
            }
        }

        /// <summary>Runs an action on the next Tick, in call order with the asks.</summary>
        public static void Post(Action Action) { jobs.Add(new Job { Action = Action }); }

        /// <summary>
        /// Queues an ask. It runs on a Tick once the player is checked in (true), waits while a connection is
        /// on its way, and fails (false) when there is none.
        /// </summary>
        public static void Ask(Action<bool> Run) { jobs.Add(new Job { Ask = Run }); }

        public static void ClearPendingAsks() { jobs.RemoveAll(J => J.Ask != null); }

        public static void ClearListeners()
        {
            FriendListeners.Clear();
            OnMessage = null;
        }

        #region Connection
        static bool ServerReachable
        {
            get
            {
                return GameServer.Reachable && !background && Settings != null && !string.IsNullOrEmpty(Settings.ServerAddress)
                       && Settings.ServerPort > 0 && Application.internetReachability != NetworkReachability.NotReachable;
            }
        }

        public static bool IsAnyConnecting(int S)
        {
            return S >= Codes.Connecting && S <= Codes.Reconnecting;
        }

        static void SetState(int NewState, string Message = "", int Code = 0)
        {
            if (NewState == State) return;
            Log(Codes.LogInfo, "Connection state " + State + " -> " + NewState + (string.IsNullOrEmpty(Message) ? "" : " (" + Message + ")"));
            // The native library writes its state changes to the device log whatever the SDK's log level.
            Debug.Log("SocialSDK native: " + Codes.StateNames[NewState] + (string.IsNullOrEmpty(Message) ? "" : " (" + Message + ")")
                      + (NewState == Codes.CheckedIn ? " as account " + AccountId : ""));
            if (!IsAnyConnecting(State) && IsAnyConnecting(NewState)) ConnectingTime = 0;
            State = NewState;
            changedThisTick = true;
            if (OnState != null) OnState(NewState, Message ?? string.Empty, Code);
        }

        static void SocialEvent(int Event)
        {
            if (OnEvent != null) OnEvent(Event);
        }

        public static void SetAutoCheckIn(byte NetworkType, string NetworkId)
        {
            autoNetworkType = NetworkType;
            autoNetworkId = NetworkId ?? string.Empty;
        }

        public static void Start(bool CheckInAfterConnection)
        {
            if (!IsSetup)
            {
                Debug.LogError("SocialSDK native: Start called before Setup.");
                return;
            }
            Post(() =>
            {
                if (State != Codes.Disconnected || CriticalError != Codes.NoError) return;
                started = true;
                checkInAfterConnection = CheckInAfterConnection;
                ReconnectAttempts = 0;
                QuickLeft = QuickReconnects;
                if (checkInAfterConnection && pendingCheckIn == null)
                    pendingCheckIn = AutoCheckIn;
                SetState(Codes.Connecting);
            });
        }

        public static void Stop()
        {
            Post(() =>
            {
                started = false;
                pendingCheckIn = null;
                AccountId = 0;
                SetState(Codes.Disconnected, "Stopped");
            });
        }

        public static void ManuallyReconnect()
        {
            Post(() =>
            {
                if (State != Codes.WaitingForManualReconnect) return;
                ReconnectAttempts = 0;
                if (pendingCheckIn == null && checkInAfterConnection) pendingCheckIn = AutoCheckIn;
                SetState(Codes.Reconnecting);
            });
        }

        public static void ResetCriticalError()
        {
            Post(() =>
            {
                if (CriticalError == Codes.NoError) return;
                CriticalError = Codes.NoError;
                if (started && State == Codes.Disconnected)
                {
                    ReconnectAttempts = 0;
                    if (checkInAfterConnection && pendingCheckIn == null) pendingCheckIn = AutoCheckIn;
                    SetState(Codes.Connecting);
                }
            });
        }

        public static void ConnectionLost()
        {
            Post(() =>
            {
                if (State != Codes.Connected && State != Codes.CheckedIn) return;
                QuickLeft = QuickReconnects;
                Wait = QuickReconnectWait;
                SetState(Codes.WaitingForQuickReconnect, "Connection lost");
            });
        }

        /// <summary>In the background the session's credentials lapse; they are renewed once the application resumes.</summary>
        public static void EnterBackground()
        {
            Post(() =>
            {
                background = true;
                if (State == Codes.Connected || State == Codes.CheckedIn)
                {
                    Wait = RenewWait;
                    SetState(Codes.WaitingForRenewingCredentials, "Application in background");
                }
            });
        }

        public static void Resume()
        {
            Post(() => background = false);
        }

        static void RaiseCritical(int Error, Action Notify)
        {
            CriticalError = Error;
            pendingCheckIn = null;
            AccountId = 0;
            Log(Codes.LogError, "Critical error " + Error);
            Notify();
            SetState(Codes.Disconnected, "Critical error", Error);
        }

        /// <summary>One connection attempt of the connecting states; the server may refuse with a critical error.</summary>
        static void Attempt()
        {
            int From = State;
            if (!ServerReachable)
            {
                Log(Codes.LogWarning, "Server " + (Settings == null ? "" : Settings.ServerAddress + ":" + Settings.ServerPort) + " not reachable");
                if (From == Codes.QuickReconnecting && --QuickLeft > 0)
                {
                    Wait = QuickReconnectWait;
                    SetState(Codes.WaitingForQuickReconnect);
                }
                else if (++ReconnectAttempts >= MaxReconnects)
                    SetState(Codes.WaitingForManualReconnect, "Server not reachable");
                else
                {
                    Wait = ReconnectWait * (1 << (ReconnectAttempts - 1));
                    SetState(Codes.WaitingForReconnect);
                }
                return;
            }
            DeviceId = GameServer.DeviceId(DeviceKey);
            TimeActual = true;
            ReconnectAttempts = 0;
            QuickLeft = QuickReconnects;
            // A reconnect picks the session it lost up again.
            if (AccountId != 0 && pendingCheckIn == null)
            {
                uint Resumed = AccountId;
                pendingCheckIn = () => CheckInAccount(Resumed);
            }
            SetState(Codes.Connected);
        }

        public static void Tick(float DeltaTime)
        {
            changedThisTick = false;
            RunJobs();

            if (IsAnyConnecting(State)) ConnectingTime += DeltaTime;
            // A state entered on this Tick does its work on the next one.
            switch (changedThisTick ? -1 : State)
            {
                case Codes.Connecting:
                case Codes.QuickReconnecting:
                case Codes.Reconnecting:
                case Codes.RenewingCredentials:
                    Attempt();
                    break;
                case Codes.WaitingForQuickReconnect:
                case Codes.WaitingForReconnect:
                case Codes.WaitingForRenewingCredentials:
                    if (background) break;
                    Wait -= DeltaTime;
                    if (Wait <= 0)
                        SetState(State == Codes.WaitingForQuickReconnect ? Codes.QuickReconnecting
                               : State == Codes.WaitingForReconnect ? Codes.Reconnecting : Codes.RenewingCredentials);
                    break;
                case Codes.Connected:
                    if (pendingCheckIn != null)
                    {
                        var CheckIn = pendingCheckIn;
                        pendingCheckIn = null;
                        CheckIn();
                    }
                    break;
                case Codes.CheckedIn:
                    if (!ServerReachable)
                    {
                        QuickLeft = QuickReconnects;
                        Wait = QuickReconnectWait;
                        SetState(Codes.WaitingForQuickReconnect, "Connection lost");
                        break;
                    }
                    var Me = Player;
                    if (Me != null && Me.SessionDevice != DeviceId)
                    {
                        int Other = Me.SessionDevice;
                        RaiseCritical(Codes.CheckInFromAnotherDevice, () => { if (OnAnotherDevice != null) OnAnotherDevice(Other); });
                    }
                    break;
            }

            GameServer.Update();
            PushLiveMessages();
        }

        /// <summary>Runs the calls queued before this Tick in order; calls made meanwhile wait for the next one.</summary>
        static void RunJobs()
        {
            if (jobs.Count == 0) return;
            var Due = jobs;
            jobs = new List<Job>();
            var Waiting = new List<Job>();
            foreach (var J in Due)
            {
                if (J.Action != null) J.Action();
                else if (State == Codes.CheckedIn) J.Ask(true);
                else if (IsAnyConnecting(State) || (State == Codes.Connected && pendingCheckIn != null)) Waiting.Add(J);
                else J.Ask(false);
            }
            Waiting.AddRange(jobs);
            jobs = Waiting;
        }

        static void PushLiveMessages()
        {
            var Me = State == Codes.CheckedIn ? Player : null;
            if (Me == null || Me.Live.Count == 0) return;
            var Live = new List<NativeMessage>(Me.Live);
            Me.Live.Clear();
            foreach (var M in Live)
            {
                if (OnMessage != null) OnMessage(string.Empty, NativeHeap.Alloc(M), true);
            }
        }
        #endregion

        #region Check in
        static void AutoCheckIn()
        {
            if (!string.IsNullOrEmpty(autoNetworkId))
                CheckInNetwork(autoNetworkType, autoNetworkId, string.Empty);
            else
                CheckInDevice(string.Empty);
        }

        /// <summary>Runs the check-in now when connected, or once the connection is made.</summary>
        public static void RequestCheckIn(Action CheckIn)
        {
            Post(() =>
            {
                if (State == Codes.Connected || State == Codes.CheckedIn) CheckIn();
                else pendingCheckIn = CheckIn;
            });
        }

        public static void CheckInDevice(string WithUserName)
        {
            Finish(GameServer.CheckInDevice(DeviceKey, WithUserName));
        }

        public static void CheckInNetwork(byte NetworkType, string NetworkId, string WithUserName)
        {
            if (string.IsNullOrEmpty(NetworkId))
            {
                Log(Codes.LogWarning, "Check in with network " + NetworkType + " refused: no network id");
                SocialEvent(Codes.CheckInFailed);
                return;
            }
            Finish(GameServer.CheckInNetwork(DeviceKey, NetworkType, NetworkId, WithUserName));
        }

        static void CheckInAccount(uint Id)
        {
            var P = GameServer.FindPlayer(Id);
            if (P == null)
            {
                AccountId = 0;
                SocialEvent(Codes.CheckInFailed);
                return;
            }
            P.SessionDevice = DeviceId;
            Finish(P);
        }

        static void Finish(GameServer.Player P)
        {
            AccountId = P.AccountId;
            UserName = P.Name;
            CustomData = P.CustomData;
            Log(Codes.LogInfo, "Checked in as account " + P.AccountId);
            if (State == Codes.CheckedIn)
                State = Codes.Connected;
            SetState(Codes.CheckedIn);
            SocialEvent(Codes.CheckInComplete);
        }

        /// <summary>Checking out closes the session; the connection then waits for a manual reconnect.</summary>
        public static void CheckOut()
        {
            Post(() =>
            {
                if (State != Codes.CheckedIn) return;
                Log(Codes.LogInfo, "Checked out account " + AccountId);
                AccountId = 0;
                pendingCheckIn = null;
                SetState(Codes.WaitingForManualReconnect, "Checked out");
            });
        }
        #endregion
    }
}
