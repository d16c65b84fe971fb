// Stand-in for the engine's web and JSON helpers: WWW (real HTTP through System.Net.Http), WWWForm, JsonUtility (System.Text.Json).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    // The request starts when the WWW is made; keepWaiting (and text, bytes, error) wait for it,
    // so a coroutine that yields it always resumes with the answer on the next frame.
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly Task _task;
        byte[] _bytes = new byte[0];
        string _error;

        public WWW(string url)
            : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            _task = Task.Run(() => Send(url, form));
        }

        public string url { get; private set; }

        /// <summary>
        /// This blocks the calling thread until the request ends, up to the client's 10-second
        /// timeout, and then returns false. Unity's WWW returns true while downloading and never
        /// blocks, so here a coroutine yielding it stalls the whole frame loop.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                _task.Wait();
                return false;
            }
        }

        public string error
        {
            get
            {
                _task.Wait();
                return _error;
            }
        }

        public byte[] bytes
        {
            get
            {
                _task.Wait();
                return _bytes;
            }
        }

        public string text
        {
            get
            {
                _task.Wait();
                return Encoding.UTF8.GetString(_bytes);
            }
        }

        void Send(string address, WWWForm form)
        {
            try
            {
                var request = form == null
                    ? new HttpRequestMessage(HttpMethod.Get, address)
                    : new HttpRequestMessage(HttpMethod.Post, address) { Content = new FormUrlEncodedContent(form.Fields) };
                using (HttpResponseMessage response = Client.Send(request))
                {
                    _bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                _error = "Request timeout";
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }
    }

    public static class JsonUtility
    {
        // Fields only, like the engine's serializer: public ones and [SerializeField] private ones,
        // not properties, not [NonSerialized] or readonly fields. Names are case-sensitive.
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            return JsonSerializer.Deserialize<T>(json, Options);
        }

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }

            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                var field = info.Properties[i].AttributeProvider as FieldInfo;
                if (field == null || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)))
                {
                    info.Properties.RemoveAt(i);
                }
            }

            for (Type type = info.Type; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    FieldInfo f = field;
                    property.Get = o => f.GetValue(o);
                    property.Set = (o, v) => f.SetValue(o, v);
                    info.Properties.Add(property);
                }
            }
        }
    }
}
