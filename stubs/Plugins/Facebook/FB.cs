// Stand-in for the Facebook Unity SDK (Facebook.Unity.FB): init works; sign-in fails unless a test sets FBStandIn.UserId.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IAccessTokenRefreshResult : IResult { }
    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = new List<string>(permissions ?? Array.Empty<string>());
        }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    /// <summary>Test switch of the stand-in: the Facebook user id a sign-in answers; null (default) makes sign-in fail.</summary>
    public static class FBStandIn
    {
        public static string UserId;
    }

    internal class Result : ILoginResult, IAccessTokenRefreshResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// onHideUnity and authResponse are ignored, and the callback runs before Init returns; the
        /// real SDK reports completion through a later callback.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Does nothing here; the real call logs an app activation event.
        /// </summary>
        public static void ActivateApp() { }

        /// <summary>
        /// No login dialog is shown, so Cancelled is never set here; the real SDK lets the user
        /// cancel the sign-in.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var result = new Result();
            if (!IsInitialized)
                result.Error = "Facebook SDK is not initialized";
            else if (string.IsNullOrEmpty(FBStandIn.UserId))
                result.Error = "Facebook sign-in is not available";
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken(FBStandIn.UserId, permissions);
                result.ResultDictionary["user_id"] = FBStandIn.UserId;
            }
            callback?.Invoke(result);
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        /// <summary>Graph calls answer only "/me" (the signed-in user's id); anything else, or no session, is an error.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = new Result();
            string path = query.Split('?')[0].TrimEnd('/');
            if (!IsLoggedIn) result.Error = "No active Facebook session";
            else if (path == "/me" || path == "me")
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
            else result.Error = "Graph request not available: " + query;
            callback?.Invoke(result);
        }

        public static class Mobile
        {
            /// <summary>Refreshes the current session's token; with no session the refresh fails.</summary>
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                var result = new Result();
                var current = AccessToken.CurrentAccessToken;
                if (current == null) result.Error = "No active Facebook session";
                else AccessToken.CurrentAccessToken = new AccessToken(current.UserId, current.Permissions);
                callback?.Invoke(result);
            }
        }
    }

    public static class Utilities
    {
        /// <summary>Whole seconds from the Unix epoch to the given time.</summary>
        public static long TotalSeconds(DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
