// Stand-in for the SWIM social SDK native plugin's core, log and time functions (the SocialSDKWrapper library).
using System;

namespace Swim.Social.Internal
{
    public static class NativeCoreFunctions
    {
        public delegate void ConnectionStateChangedDelegate(int ConnectionState, string Message, int Code);
        public delegate void SocialEventDelegate(int SocialEvent);
        public delegate void ErrorVersionTooOldDelegate(string RequiredVersion);
        public delegate void ErrorMaintenanceModeDelegate(string Message, long EndTime, long ActualTime);
        public delegate void ErrorCheckInFromAnotherDeviceDelegate(int DeviceID);
        public delegate void ErrorPlayerBanned(string ReasonName, string ReasonText, string ReasonOther, int AccountId);
        public delegate void EchoDelegate(uint AskID, string Label, string Message, bool Status);
        public delegate void ProfanityCheckDelegate(uint AskID, string Label, int ProfanityCheckResult, string CensoredString, bool Status);

        static IntPtr userName, countryCode, languageCode, sdkVersion;

        /// <summary>The settings are copied, so the caller may dispose them afterwards.</summary>
        public static void Setup(IntPtr Settings, ConnectionStateChangedDelegate OnConnectionStateChanged, SocialEventDelegate OnSocialEvent)
        {
            var Data = NativeHeap.Get<NativeSettings>(Settings);
            NativePlugin.Settings = Data == null ? new NativeSettings() : Data.Clone();
            NativePlugin.SetAutoCheckIn(NativePlugin.Settings.NetworkTypeUsedForAutoCheckin, NativePlugin.Settings.NetworkIdUsedForAutoCheckin);
            NativePlugin.OnState = OnConnectionStateChanged;
            NativePlugin.OnEvent = OnSocialEvent;
        }

        /// <summary>Changing settings is refused while a connection is open or on its way.</summary>
        public static bool ChangeSDKSettings(IntPtr Settings)
        {
            var Data = NativeHeap.Get<NativeSettings>(Settings);
            if (Data == null || !NativePlugin.IsSetup || NativePlugin.State != Codes.Disconnected)
                return false;
            NativePlugin.Settings = Data.Clone();
            NativePlugin.SetAutoCheckIn(Data.NetworkTypeUsedForAutoCheckin, Data.NetworkIdUsedForAutoCheckin);
            return true;
        }

        public static void SetCriticalErrorsDelegates(ErrorVersionTooOldDelegate VersionTooOld, ErrorMaintenanceModeDelegate Maintenance,
            ErrorCheckInFromAnotherDeviceDelegate CheckInFromAnotherDevice, ErrorPlayerBanned PlayerBanned)
        {
            // Only another device's check-in can happen here; no version limit, maintenance or ban is set.
            NativePlugin.OnAnotherDevice = CheckInFromAnotherDevice;
        }

        public static void SetJavaActivity(IntPtr Activity) { }

        public static void Start(bool CheckInAfterConnection) { NativePlugin.Start(CheckInAfterConnection); }
        public static void Stop() { NativePlugin.Stop(); }
        public static void ManuallyReconnect() { NativePlugin.ManuallyReconnect(); }
        public static void ResetCriticalErrorState() { NativePlugin.ResetCriticalError(); }
        public static void Tick(float DeltaTime) { NativePlugin.Tick(DeltaTime); }
        public static void OnInternetConnectionLost() { NativePlugin.ConnectionLost(); }
        public static void OnApplicationWillEnterBackground() { NativePlugin.EnterBackground(); }
        public static void OnApplicationResume() { NativePlugin.Resume(); }
        public static void ClearPendingAsks() { NativePlugin.ClearPendingAsks(); }
        public static void ClearListeners() { NativePlugin.ClearListeners(); }

        /// <summary>Closes the connection and forgets the delegates; the server keeps its data.</summary>
        public static void CleanUp() { NativePlugin.Reset(); }

        public static int GetCurrentConnectionState() { return NativePlugin.State; }
        public static bool IsSDKSetup() { return NativePlugin.IsSetup; }
        public static int GetDeviceId() { return NativePlugin.DeviceId; }
        public static int GetAccountId() { return (int)NativePlugin.AccountId; }
        public static IntPtr GetUserName() { return NativeHeap.Ansi(ref userName, NativePlugin.AccountId == 0 ? string.Empty : NativePlugin.UserName); }
        public static IntPtr GetCountryCode() { return NativeHeap.Ansi(ref countryCode, NativePlugin.CountryCode); }

        public static IntPtr GetLanguageCode()
        {
            return NativeHeap.Ansi(ref languageCode, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public static float GetTimeToNextReconnect()
        {
            int S = NativePlugin.State;
            bool Waiting = S == Codes.WaitingForQuickReconnect || S == Codes.WaitingForReconnect || S == Codes.WaitingForRenewingCredentials;
            return Waiting ? Math.Max(0f, NativePlugin.Wait) : 0f;
        }

        public static float GetCurrentConnectingTime() { return NativePlugin.IsAnyConnecting(NativePlugin.State) ? NativePlugin.ConnectingTime : 0f; }
        public static float GetGlobalTimeLockLeft() { return 0f; }
        public static int GetQuickReconnectionsLeft() { return NativePlugin.QuickLeft; }
        public static bool GetHasCriticalError() { return NativePlugin.CriticalError != Codes.NoError; }
        public static int GetCurrentCriticalError() { return NativePlugin.CriticalError; }
        public static IntPtr GetSDKVersion() { return NativeHeap.Ansi(ref sdkVersion, "standin-1.0"); }

        public static void Echo(uint AskID, string Label, EchoDelegate Callback, string Message)
        {
            NativePlugin.Ask(Ok => Callback(AskID, Label, Ok ? Message : string.Empty, Ok));
        }

        /// <summary>The server keeps no word list here: every text comes back clean (0) and unchanged.</summary>
        public static void ProfanityCheck(uint AskID, string Label, ProfanityCheckDelegate Callback, string StringToCheck, string LanguageCode)
        {
            NativePlugin.Ask(Ok =>
            {
                Callback(AskID, Label, 0, Ok ? StringToCheck ?? string.Empty : string.Empty, Ok);
            });
        }
    }

    public static class NativeLogFunctions
    {
        public delegate void LogDelegate(string Line);

        public static void SetLogDelegate(int LogLevel, LogDelegate Callback)
        {
            NativePlugin.LogLevel = LogLevel;
            NativePlugin.OnLog = Callback;
        }

        public static void ChangeLogLevel(int LogLevel) { NativePlugin.LogLevel = LogLevel; }

        /// <summary>Hands the queued log lines to the log delegate.</summary>
        public static void CheckLogs() { NativePlugin.DrainLogs(); }
    }

    public static class NativeTimeFunctions
    {
        /// <summary>True once a connection has synchronised the clock with the server.</summary>
        public static bool IsTimeActual() { return NativePlugin.TimeActual; }

        /// <summary>Seconds since 1970 on the server's clock; 0 when asked for actual time that is not synchronised yet.</summary>
        public static ulong GetServerTime(bool EnsureTimeIsActual)
        {
            if (EnsureTimeIsActual && !NativePlugin.TimeActual)
                return 0;
            return (ulong)(NativePlugin.TimeActual ? GameServer.Now : DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        public static ulong GetLocalTime() { return (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }
}
