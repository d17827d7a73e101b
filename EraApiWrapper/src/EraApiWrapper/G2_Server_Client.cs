/*
 * Removes one computer record from the server with a single RpcRemoveComputerRequest and treats a
 * reply lacking RpcRemoveComputerResponse as a refusal.
 */
namespace EraApiWrapper
{
    public partial class G2_Server
    {
        public static class Client
        {
            /// <summary>
            /// Remove a computer from the server
            /// </summary>
            /// <param name="computerUuid">Uuid of the computer</param>
            public static void removeComputerRequest(string computerUuid)
            {
                using (ERARequest r = new ERARequest("Era.Common.NetworkMessage.ConsoleApi.Groups.RpcRemoveComputerRequest", false))
                {
                    r.AddProperty("computerUuid", computerUuid);
                    // Process throws on its own when the native call fails; this covers a call
                    // that succeeds but whose reply has no removal response, and r still holds
                    // that reply for the message.
                    if (!r.Process().Contains("RpcRemoveComputerResponse"))
                    {
                        throw new G2_Exception("Could not remove computer " + computerUuid + ": " + replyMessage(r.ToString()));
                    }
                }
            }
        }
    }
}
