// Stand-in for the Swrve SDK: queues events and user properties and "sends" them to the log on SendQueuedEvents; remote resources answer what was set on them; a push handed to NotificationReceived goes to the registered push listener.
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SwrveUnity;
using UnityEngine;

namespace Swrve
{
    public class SwrveConfig
    {
        public string UserId;
        public bool PushNotificationEnabled;
        public HashSet<string> PushNotificationEvents = new HashSet<string>();
    }

    public class SwrveEvent
    {
        public string Type;
        public string Name;
        public Dictionary<string, string> Payload;

        public override string ToString()
        {
            string body = string.Join(", ", Payload.Select(p => p.Key + "=" + p.Value));
            return Type + (Name != null ? " " + Name : string.Empty) + " {" + body + "}";
        }
    }

    public class SwrveSDK
    {
        private const string UserIdKey = "Swrve.UserId";
        private readonly List<SwrveEvent> queue = new List<SwrveEvent>();

        public int AppId { get; private set; }
        public string UserId { get; private set; }
        public bool Initialised { get; private set; }
        public SwrveConfig Config { get; private set; } = new SwrveConfig();
        public int LastSwrveErrorCode { get; private set; } = -1;
        public string LastSwrveErrorMessage { get; private set; } = string.Empty;
        public SwrveResourceManager ResourceManager { get; } = new SwrveResourceManager();
        public IReadOnlyList<SwrveEvent> QueuedEvents => queue;
        /// <summary>The latest events sent (at most MaxSentKept), oldest first.</summary>
        public List<SwrveEvent> SentEvents { get; } = new List<SwrveEvent>();
        public const int MaxSentKept = 1000;
        public ISwrvePushNotificationListener PushNotificationListener;

        /// <summary>Starts the SDK: the user id is the config's, else the one kept from an earlier run, else a new one.</summary>
        public void Init(int appId, string apiKey, SwrveConfig config = null)
        {
            AppId = appId;
            if (config != null) Config = config;
            UserId = Config.UserId;
            if (string.IsNullOrEmpty(UserId))
            {
                UserId = PlayerPrefs.GetString(UserIdKey, string.Empty);
                if (string.IsNullOrEmpty(UserId))
                {
                    UserId = Guid.NewGuid().ToString();
                    PlayerPrefs.SetString(UserIdKey, UserId);
                    PlayerPrefs.Save();
                }
            }
            Initialised = true;
            // The remote config the Swrve server would send: src/Resources/Swrve/resources.json (resource, attribute, value).
            var remote = Resources.Load<TextAsset>("Swrve/resources");
            if (remote != null) ResourceManager.SetResources(JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(remote.text));
            ResourceManager.MarkDownloaded();
        }

        /// <summary>A push the push service delivered (its JSON payload), handed to the registered listener.</summary>
        public void NotificationReceived(string notificationJson)
        {
            if (PushNotificationListener != null) PushNotificationListener.OnNotificationReceived((Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(notificationJson));
        }

        private void Queue(string type, string name, IDictionary<string, string> payload)
        {
            queue.Add(new SwrveEvent { Type = type, Name = name, Payload = payload != null ? new Dictionary<string, string>(payload) : new Dictionary<string, string>() });
        }

        public void NamedEvent(string name, Dictionary<string, string> payload = null) { Queue("event", name, payload); }

        public void UserUpdate(Dictionary<string, string> attributes) { Queue("user", null, attributes); }

        public void CurrencyGiven(string givenCurrency, double amount)
        {
            Queue("currency_given", givenCurrency, new Dictionary<string, string> { { "amount", amount.ToString(CultureInfo.InvariantCulture) } });
        }

        public void Purchase(string item, string currency, int cost, int quantity)
        {
            Queue("purchase", item, new Dictionary<string, string>
            {
                { "currency", currency }, { "cost", cost.ToString(CultureInfo.InvariantCulture) }, { "quantity", quantity.ToString(CultureInfo.InvariantCulture) }
            });
        }

        public void Iap(int quantity, string productId, double productPrice, string currency)
        {
            Queue("iap", productId, new Dictionary<string, string>
            {
                { "quantity", quantity.ToString(CultureInfo.InvariantCulture) }, { "price", productPrice.ToString(CultureInfo.InvariantCulture) }, { "currency", currency }
            });
        }

        /// <summary>Sends every queued event, in order, by writing it to the log; the queue is then empty.</summary>
        public void SendQueuedEvents()
        {
            foreach (var e in queue)
            {
                Debug.Log("Swrve: sent " + e);
                if (SentEvents.Count >= MaxSentKept) SentEvents.RemoveAt(0);
                SentEvents.Add(e);
            }
            queue.Clear();
        }
    }

    public class SwrveResource
    {
        public SwrveResource(string uid, IDictionary<string, string> attributes)
        {
            Attributes = new Dictionary<string, string>(attributes ?? new Dictionary<string, string>());
        }

        public Dictionary<string, string> Attributes { get; }

        public bool AttributeExists(string attributeName) => Attributes.ContainsKey(attributeName);

        /// <summary>The attribute's value read as T; the default when it is missing or does not read as T.</summary>
        public T GetAttribute<T>(string attributeName, T defaultValue)
        {
            if (!Attributes.TryGetValue(attributeName, out string raw) || raw == null) return defaultValue;
            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type == typeof(string)) return (T)(object)raw;
                if (type == typeof(bool)) return (T)(object)bool.Parse(raw.Trim());
                if (type.IsEnum) return (T)Enum.Parse(type, raw.Trim(), true);
                return (T)Convert.ChangeType(raw.Trim(), type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return defaultValue;
            }
        }
    }

    public class SwrveResourceManager
    {
        public Dictionary<string, SwrveResource> UserResources { get; } = new Dictionary<string, SwrveResource>();
        public bool Downloaded { get; private set; }
        public event Action ResourcesUpdated;

        internal void MarkDownloaded() { Downloaded = true; ResourcesUpdated?.Invoke(); }

        /// <summary>Sets the remote resources (resource name, then attribute name to value), replacing what was there.</summary>
        public void SetResources(Dictionary<string, Dictionary<string, string>> resources)
        {
            UserResources.Clear();
            foreach (var r in resources) UserResources[r.Key] = new SwrveResource(r.Key, r.Value);
            ResourcesUpdated?.Invoke();
        }

        public SwrveResource GetResource(string resourceId) => UserResources.TryGetValue(resourceId, out var resource) ? resource : null;

        /// <summary>The attribute of the named resource, else the caller's default.</summary>
        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            var resource = GetResource(resourceId);
            return resource != null ? resource.GetAttribute(attributeName, defaultValue) : defaultValue;
        }
    }
}
