/*
 * Delivers a confirmed debone result to the transport and falls back to the persistent queue when
 * delivery fails. Each call first retries queued entries in order, stopping at the first failure,
 * and then sends the current result. A success is announced through alerts, while a failure stores
 * the result with Add so a later call retries it. The lock runs calls from several background
 * tasks one at a time, so queue reads and transport sends don't interleave.
 */
using Newtonsoft.Json;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.VELRERIA.DebonePlugin.Transport;
using System;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal sealed class DeboneDataSender
    {
        internal const string QueuedMessage = "Couldn't send debone to server, data saved to queue";
        internal const string NotPostedMessage = "Debone document created but not posted, it will be posted with the next debone";
        internal const string QueueErrorMessage = "Couldn't save debone data to queue, see plugin log";

        private readonly IDeboneTransport transport;
        private readonly IDeboneQueue queue;
        private readonly IAlerts alerts;
        private readonly ILog log;
        private readonly object sendLock = new object();

        public DeboneDataSender(IDeboneTransport transport, IDeboneQueue queue, IAlerts alerts, ILog log)
        {
            this.transport = transport;
            this.queue = queue;
            this.alerts = alerts;
            this.log = log;
        }

        public void SendDeboneData(DeboneResultDto deboneResultDto)
        {
            // Queued debone items are resent first and one by one, so their documents are created
            // on the transport in the same order as the debone operations happened.
            lock (sendLock)
            {
                // A failure while retrying the queue is only logged, and the current result is
                // still sent.
                try
                {
                    ResendQueuedDeboneData();
                }
                catch (Exception e)
                {
                    log.Error("Error while resending queued debone data", e);
                }

                log.Info($"Sending current debone data ({deboneResultDto.Amount} kg) to server");
                // Only a false return leads to queueing; an exception from Send is not caught in
                // this method.
                if (transport.Send(deboneResultDto))
                {
                    log.Info("Successfully sent current debone data to server");
                    alerts.Notify($"Debone sent to server: {DeboneCalculator.FormatKg(deboneResultDto.Amount)}");
                    return;
                }

                try
                {
                    queue.Add(deboneResultDto);
                    // A DocumentId on the result means the transport got as far as creating a
                    // document, so the message says it awaits posting instead of just being
                    // queued.
                    alerts.Error(deboneResultDto.DocumentId == null ? QueuedMessage : NotPostedMessage);
                }
                catch (Exception e)
                {
                    // The full JSON goes to the log, so the data is at least kept there.
                    log.Error("Cannot add debone data to queue, the data is lost: " + JsonConvert.SerializeObject(deboneResultDto), e);
                    alerts.Error(QueueErrorMessage);
                }
            }
        }

        /// <summary>
        /// Entries are tried in queue order and the loop returns at the first failure, so a later
        /// entry is never sent before an earlier one.
        /// </summary>
        private void ResendQueuedDeboneData()
        {
            foreach (var queueItem in queue.GetAll())
            {
                log.Info($"Trying to resend queue entry {queueItem.Id} ({queueItem.Date})");
                // Send may set DocumentId on the entry; comparing against this snapshot shows
                // whether it did.
                var documentIdBeforeSend = queueItem.DocumentId;

                if (transport.Send(queueItem))
                {
                    log.Info($"Successfully resent queue entry {queueItem.Id} ({queueItem.Date})");
                    // An entry is removed by Id only after its send succeeded.
                    queue.Remove(queueItem.Id);
                    alerts.Notify($"Queued debone of {queueItem.Date} sent to server: {DeboneCalculator.FormatKg(queueItem.Amount)}");
                }
                else
                {
                    // The transport may create the document before the operation itself fails,
                    // so the remaining DocumentId has to be stored to avoid double documents.
                    if (queueItem.DocumentId != documentIdBeforeSend)
                    {
                        queue.Update(queueItem);
                    }
                    log.Warn($"Resending queue entry {queueItem.Id} failed, the rest of the queue waits for the next debone");
                    return;
                }
            }
        }
    }
}
