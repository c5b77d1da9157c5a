using System.Threading.Tasks;
using VelleVelLib.Response;

namespace BellaRia.API
{
    /// <summary>
    /// Asks the server's balancer which streaming server carries the live stream.
    /// </summary>
    public static class ApiBilanciamentoOld
    {
        public static async Task<string> getUrlStreaming(bool isApple, bool isDebug)
        {
            var risposta = await ApiRestClient.Chiama<StreamingResponse>("getUrlStreaming", ("isApple", isApple), ("isDebug", isDebug)).ConfigureAwait(false);
            return risposta?.LiveStreamUrl;
        }
    }
}
