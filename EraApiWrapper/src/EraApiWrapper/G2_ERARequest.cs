using System;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EraApiWrapper
{
    /// <summary>
    /// One request to the server, sent as {"requestName": {properties}}; after Process it holds the reply
    /// </summary>
    public class ERARequest : IDisposable
    {
        private readonly string requestName;
        private readonly JObject properties = new JObject();
        private string reply = "";

        /// <param name="requestName">Name of the request, such as Era.ServerApi.StartRequest</param>
        /// <param name="async">Requests are always processed synchronously; every caller passes false</param>
        public ERARequest(string requestName, Boolean async)
        {
            this.requestName = requestName;
        }

        public void AddProperty(string name, object value)
        {
            properties.Add(name, JToken.FromObject(value));
        }

        /// <summary>
        /// Send the request and keep the server's reply
        /// </summary>
        /// <returns>This request, holding the reply</returns>
        public ERARequest Process()
        {
            IntPtr response;
            int status = G2_Native.era_process_request(new JObject(new JProperty(requestName, properties)).ToString(Formatting.None), out response);
            if (status != G2_Native.Errors.ErrorCodes.ERA_SUCCESS)
            {
                throw new G2_Exception(requestName + " failed: " + G2_Native.Errors.ErrorDescriptions[status]);
            }

            try
            {
                reply = Marshal.PtrToStringUTF8(response);
            }
            finally
            {
                G2_Native.era_free(response);
            }
            return this;
        }

        /// <summary>
        /// Send a request that has no properties
        /// </summary>
        public static ERARequest ProcessRequest(string requestName)
        {
            return new ERARequest(requestName, false).Process();
        }

        public Boolean ContainsTrue()
        {
            return containsBoolean(true);
        }

        public Boolean ContainsFalse()
        {
            return containsBoolean(false);
        }

        public Boolean Contains(string text)
        {
            return reply.Contains(text);
        }

        private Boolean containsBoolean(Boolean value)
        {
            return JObject.Parse(reply).Descendants().Any(t => t.Type == JTokenType.Boolean && (Boolean)t == value);
        }

        /// <summary>
        /// The reply's JSON
        /// </summary>
        public override string ToString()
        {
            return reply;
        }

        /// <summary>
        /// Process copies the native reply and frees it at once, so nothing is left to release
        /// </summary>
        public void Dispose()
        {
        }
    }
}
