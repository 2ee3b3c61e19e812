// Stand-in for the Unity engine: web requests, the Android bridge (a device stand-in that prints
// each call), analytics and the purchasing catalog types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A real HTTP GET through HttpClient, which honours the http_proxy setting. Dispose stops it.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task<string> request;

        public WWW(string url)
        {
            request = Fetch(url, cancel.Token);
        }

        public void Dispose()
        {
            cancel.Cancel();
            cancel.Dispose();
        }

        static async Task<string> Fetch(string url, CancellationToken token)
        {
            using (var response = await client.GetAsync(url, token))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync(token);
            }
        }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        public string error
        {
            get { return request.IsFaulted ? request.Exception.InnerException.Message : null; }
        }

        public string text
        {
            get { return request.IsCompletedSuccessfully ? request.Result : string.Empty; }
        }
    }

    /// <summary>
    /// Device stand-in for a Java object: it prints each call, keeps the extras put on it, and
    /// returns objects that describe the call that made them.
    /// </summary>
    public class AndroidJavaObject
    {
        protected readonly string className;
        readonly List<string> extras = new List<string>();
        readonly object[] args;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args;
        }

        public void Call(string methodName, params object[] args)
        {
            Console.WriteLine("Android: " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
            if (methodName == "startActivity" && args[0] is AndroidJavaObject chooser)
                foreach (var intent in chooser.args.OfType<AndroidJavaObject>())
                    foreach (var extra in intent.extras)
                        Console.WriteLine("Android:   " + extra);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            extras.Add(methodName + " " + string.Join(" = ", args));
            // Returns this object itself, whatever the method, where Unity returns the Java
            // method's result. A T that this object cannot be cast to throws.
            return (T)(object)this;
        }

        public T GetStatic<T>(string fieldName)
        {
            // Gives the class and field names joined, not the field's value as Unity does.
            if (typeof(T) == typeof(string)) return (T)(object)(className + "." + fieldName);
            return (T)(object)new AndroidJavaObject(className + "." + fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Console.WriteLine("Android: " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
            // Returns a new object describing the call, not the Java method's result as Unity
            // does.
            return (T)(object)new AndroidJavaObject(className + "." + methodName, args);
        }

        public override string ToString()
        {
            return className + (args.Length > 0 ? "(" + string.Join(", ", args) + ")" : string.Empty);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName)
        {
            // Only prints the name; Unity sends the event to its analytics service.
            Console.WriteLine("Analytics: " + customEventName);
        }
    }
}

namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string localizedPriceString { get; set; }
    }

    public class Product
    {
        public string id { get; set; }

        public ProductMetadata metadata { get; set; }
    }

    public class ProductCollection
    {
        readonly List<Product> all;

        public ProductCollection(IEnumerable<Product> products)
        {
            all = products.ToList();
        }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.id == id);
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }
}
