/*
 * Deactivates the product on a set of computers by wrapping a DeactivateRequest, serialised to a
 * JSON string, inside an RpcCeCoreRpcRequest sent through ERARequest. The reply is unwrapped from
 * its RpcCeCoreRpcResponse when it has one and checked for a DeactivateResponse; any other reply
 * becomes a G2_Exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EraApiWrapper
{
    public partial class G2_Server
    {
        public static class Activation
        {
            /// <summary>
            /// Deactivate the product on computers
            /// </summary>
            /// <param name="computerUuids">Uuids of the computers</param>
            public static void deactivateClients(string[] computerUuids)
            {
                // The inner request is built as its own object and passed below as a single-line
                // string, so it travels as the value of the "request" property rather than as
                // nested JSON.
                JObject request = new JObject(new JProperty("DeactivateRequest", new JObject(new JProperty("computerUuids", new JArray(computerUuids)))));
                string reply;
                using (ERARequest r = new ERARequest("Era.Common.NetworkMessage.ConsoleApi.CeCore.RpcCeCoreRpcRequest", false))
                {
                    r.AddProperty("request", request.ToString(Formatting.None));
                    reply = r.Process().ToString();
                }

                // When the deserialised reply has no RpcCeCoreRpcResponse, the whole outer reply
                // is checked and reported instead.
                G2_Native_Classes.JSON_RpcCeCoreRpcResponse.RpcCeCoreRpcResponse response = JsonConvert.DeserializeObject<G2_Native_Classes.JSON_RpcCeCoreRpcResponse.RootObject>(reply).RpcCeCoreRpcResponse;
                string innerReply = response == null ? reply : response.response;
                // A substring test: any inner reply that mentions DeactivateResponse counts as
                // success, and Process has already thrown if the native call itself failed.
                if (!innerReply.Contains("DeactivateResponse"))
                {
                    throw new G2_Exception("Could not deactivate clients: " + replyMessage(innerReply));
                }
            }
        }
    }
}
