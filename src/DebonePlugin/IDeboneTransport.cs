using Resto.Front.Api.VELRERIA.DebonePlugin.Models;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal interface IDeboneTransport
    {
        /// <summary>
        /// Returns true only when the result's document is posted. Never throws.
        /// </summary>
        bool Send(DeboneResultDto deboneResultDto);
    }
}
