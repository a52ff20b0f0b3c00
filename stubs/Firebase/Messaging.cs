// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): nothing arrives from outside; the host or a test hands messages and tokens to the app's service.
namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data, string from = null)
        {
            Data = data ?? new Dictionary<string, string>();
            From = from;
        }

        public IDictionary<string, string> Data { get; }

        public string From { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        private static FirebaseMessagingService service;

        public virtual void OnNewToken(string newToken) { }

        public virtual void OnMessageReceived(RemoteMessage remoteMessage) { }

        /// <summary>Host/test helper: hands a message to the app's messaging service (made on first use), as Firebase would.</summary>
        public static void Deliver(RemoteMessage message) => Service.OnMessageReceived(message);

        /// <summary>Host/test helper: a message with this data payload, e.g. { ["body"] = "Hello" }.</summary>
        public static void Deliver(IDictionary<string, string> data, string from = null) => Deliver(new RemoteMessage(data, from));

        /// <summary>Host/test helper: tells the app's messaging service about a new registration token.</summary>
        public static void DeliverNewToken(string token) => Service.OnNewToken(token);

        /// <summary>The app's service: the one concrete subclass in the loaded assemblies, made and created on first use.</summary>
        private static FirebaseMessagingService Service
        {
            get
            {
                if (service == null)
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                        .FirstOrDefault(t => !t.IsAbstract && t != typeof(FirebaseMessagingService) && typeof(FirebaseMessagingService).IsAssignableFrom(t))
                        ?? throw new InvalidOperationException("No FirebaseMessagingService subclass is loaded.");
                    service = (FirebaseMessagingService)Activator.CreateInstance(type);
                    service.OnCreate();
                }
                return service;
            }
        }
    }
}
