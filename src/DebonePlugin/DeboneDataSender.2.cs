/*
 * Sends a debone result to the server, but first retries anything left in the on-disk queue from
 * earlier failed sends. Queued entries go out in stored order, and each is removed once it is
 * sent; the first failure ends the retry pass. If the current send throws, the result is added to
 * the queue, where it is merged with any entry of the same date.
 */
using System.Collections.Generic;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.VELRERIA.DebonePlugin.Transport;
using Resto.Front.Api.VELRERIA.DebonePlugin.Transport.TransportModels;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal class DeboneDataSender
    {
        private readonly DeboneQueue deboneQueue = new DeboneQueue();
        private readonly TransportManager transportNetwork = new TransportManager();
        
        public void SendDeboneData(DeboneResultDto deboneResultDto)
        {
            // Runs before the current send so older queued days go out first; a failure here does
            // not stop the attempt below.
            ResendQueuedDeboneData();
            
            try
            {
                PluginContext.Log.Info("Sending current debone data to server");
                transportNetwork.SendDeboneData(deboneResultDto);
                PluginContext.Log.Info("Successfully sent current debone data to server");
            }
            catch
            {
                deboneQueue.AddDeboneData(deboneResultDto);
            }
        }

        private void ResendQueuedDeboneData()
        {
            List<DeboneResultDto> queueItems = deboneQueue.GetAllDeboneData();
            if (queueItems.Count == 0)
                return;
            
            foreach (DeboneResultDto queueItem in queueItems)
            {
                try
                {
                    PluginContext.Log.Info("Trying to resend " + queueItem.Date + " data from queue");
                    transportNetwork.SendDeboneData(queueItem);
                    PluginContext.Log.Info("Successfully resent " + queueItem.Date + " data from queue");
                    deboneQueue.RemoveDeboneData(queueItem.Date);
                }
                catch
                {
                    break;
                }
            }
        }
    }
}
