/*
 * Keeps undelivered debone results in a text file, one JSON object per line, so they survive
 * restarts and can be retried. Each public method takes the same lock, reads the whole file,
 * changes the list in memory and rewrites the file through a temporary copy. Entries are
 * identified by a generated Id, which Update and Remove use to find them. Add merges a result
 * without a DocumentId into an existing same-date entry that also lacks one.
 */
using Newtonsoft.Json;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal sealed class DeboneQueue : IDeboneQueue
    {
        public const string QueueFileName = "debone_queue.txt";
        private const string TempFileExtension = ".tmp";

        private readonly ILog log;
        private readonly IAlerts alerts;
        private readonly string dataPath;
        private readonly string filePath;
        /// <summary>
        /// The lock is held across each whole read-modify-write cycle, so two calls can't lose each
        /// other's changes.
        /// </summary>
        private readonly object queueLock = new object();

        public DeboneQueue(string dataPath, ILog log, IAlerts alerts)
        {
            this.log = log;
            this.alerts = alerts;
            this.dataPath = dataPath;
            filePath = Path.Combine(dataPath, QueueFileName);
        }

        /// <summary>
        /// Returns freshly deserialized objects; changing them affects the file only through a
        /// later Update.
        /// </summary>
        public List<DeboneResultDto> GetAll()
        {
            lock (queueLock)
            {
                return ReadQueue();
            }
        }

        public void Add(DeboneResultDto deboneResultDto)
        {
            lock (queueLock)
            {
                var queueItems = ReadQueue();

                // Nothing sent yet means the document isn't on the transport, so no document exists
                // for the debone data yet, a second debone of the day merges into it instead of
                // being queued as a separate entry and a second document.
                var sameDateQueueItem = deboneResultDto.DocumentId == null
                    ? queueItems.FirstOrDefault(x => x.DocumentId == null && x.Date == deboneResultDto.Date)
                    : null;

                if (sameDateQueueItem != null)
                {
                    Merge(sameDateQueueItem, deboneResultDto);
                    log.Info($"Debone data of {deboneResultDto.Date} merged into queue entry {sameDateQueueItem.Id}");
                }
                else
                {
                    // The stored entry is a copy, so an Id generated here is not set on the
                    // caller's object.
                    var queueItem = Copy(deboneResultDto);
                    // A result that already has an Id keeps it, so an entry keeps its identity
                    // when it is added again.
                    if (string.IsNullOrEmpty(queueItem.Id))
                    {
                        queueItem.Id = NewId();
                    }
                    queueItems.Add(queueItem);
                    log.Info($"Debone data of {queueItem.Date} added to queue as entry {queueItem.Id}" + (queueItem.DocumentId == null ? "" : $" (document {queueItem.DocumentId} created, not posted)"));
                }

                WriteQueue(queueItems);
            }
        }

        /// <summary>
        /// Replaces the whole entry with the matching Id; if no entry matches, the result is
        /// appended instead of dropped.
        /// </summary>
        public void Update(DeboneResultDto deboneResultDto)
        {
            lock (queueLock)
            {
                var queueItems = ReadQueue();
                var index = queueItems.FindIndex(x => x.Id == deboneResultDto.Id);
                if (index < 0)
                {
                    log.Warn($"Queue entry {deboneResultDto.Id} not found for update, adding it");
                    queueItems.Add(Copy(deboneResultDto));
                }
                else
                {
                    queueItems[index] = Copy(deboneResultDto);
                }
                WriteQueue(queueItems);
                log.Info($"Queue entry {deboneResultDto.Id} updated");
            }
        }

        public void Remove(string id)
        {
            lock (queueLock)
            {
                var queueItems = ReadQueue();
                // When nothing matched, the file is left untouched.
                if (queueItems.RemoveAll(x => x.Id == id) == 0)
                {
                    log.Warn($"Queue entry {id} not found for removal");
                    return;
                }
                WriteQueue(queueItems);
                log.Info($"Queue entry {id} removed");
            }
        }

        /// <summary>
        /// Parses the file line by line; a missing file counts as an empty queue, and blank lines
        /// are skipped.
        /// </summary>
        private List<DeboneResultDto> ReadQueue()
        {
            var queueItems = new List<DeboneResultDto>();
            if (!File.Exists(filePath))
            {
                return queueItems;
            }

            var idGenerated = false;
            var lines = File.ReadAllLines(filePath, Encoding.UTF8);
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                DeboneResultDto deboneResultDto;
                try
                {
                    deboneResultDto = JsonConvert.DeserializeObject<DeboneResultDto>(line);
                }
                catch (Exception e)
                {
                    // An unreadable line is reported and skipped; because writes rebuild the file
                    // from the parsed entries, any later write leaves that line out.
                    var errorMessage = "Cannot read debone queue line: " + line;
                    log.Error(errorMessage, e);
                    alerts.Error(errorMessage);
                    continue;
                }

                if (deboneResultDto == null)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(deboneResultDto.Id))
                {
                    deboneResultDto.Id = NewId();
                    idGenerated = true;
                }
                queueItems.Add(deboneResultDto);
            }

            // Generated Ids are written back at once, so the next read sees the same Ids and
            // Update or Remove can find them.
            if (idGenerated)
            {
                WriteQueue(queueItems);
            }

            return queueItems;
        }

        /// <summary>
        /// Writes all entries to a temporary file first and then swaps it in, so the queue file is
        /// replaced as a whole rather than written in place.
        /// </summary>
        private void WriteQueue(List<DeboneResultDto> queueItems)
        {
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }

            var tempPath = filePath + TempFileExtension;
            var lines = queueItems.Select(x => JsonConvert.SerializeObject(x)).ToArray();

            try
            {
                File.WriteAllLines(tempPath, lines, new UTF8Encoding(false));
                // File.Replace needs an existing target, so the first write moves the temporary
                // file into place instead; the null argument means no backup copy is kept.
                if (File.Exists(filePath))
                {
                    File.Replace(tempPath, filePath, null);
                }
                else
                {
                    File.Move(tempPath, filePath);
                }
            }
            catch
            {
                // The temporary file is removed and the original exception is rethrown, leaving
                // its handling to the caller.
                TryDeleteTempFile(tempPath);
                throw;
            }
        }

        /// <summary>
        /// Folds a new result into an existing entry: e.g. an existing 3.6 kg with product P at 4,
        /// plus a new 1.8 kg with P at 2 and Q at 1, gives 5.4 kg with P at 6 and Q at 1.
        /// </summary>
        private static void Merge(DeboneResultDto existing, DeboneResultDto newItem)
        {
            existing.Amount += newItem.Amount;
            // User names are kept as a ", "-joined list and a name already in it is not added
            // again, so user1, then user2, then user1 gives "user1, user2".
            if (!string.IsNullOrEmpty(newItem.UserName))
            {
                if (string.IsNullOrEmpty(existing.UserName))
                {
                    existing.UserName = newItem.UserName;
                }
                else if (!existing.UserName.Split(new[] { ", " }, StringSplitOptions.None).Contains(newItem.UserName))
                {
                    existing.UserName += ", " + newItem.UserName;
                }
            }

            // The existing entry gets an empty list if it had none, before any items are added.
            if (existing.Items == null)
            {
                existing.Items = new List<DeboneResultItemDto>();
            }

            if (newItem.Items == null)
            {
                return;
            }

            foreach (var newDeboneItem in newItem.Items)
            {
                var existingDeboneItem = existing.Items.FirstOrDefault(x => x.ProductId == newDeboneItem.ProductId);
                if (existingDeboneItem != null)
                {
                    existingDeboneItem.Amount += newDeboneItem.Amount;
                }
                else
                {
                    existing.Items.Add(new DeboneResultItemDto
                    {
                        ProductId = newDeboneItem.ProductId,
                        Amount = newDeboneItem.Amount,
                    });
                }
            }
        }

        /// <summary>
        /// Makes a deep copy through a JSON round trip, so the copy shares no objects with the
        /// original.
        /// </summary>
        private static DeboneResultDto Copy(DeboneResultDto item)
        {
            return JsonConvert.DeserializeObject<DeboneResultDto>(JsonConvert.SerializeObject(item));
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        // Partially written file next to the queue, its name keeps no .txt extension so it's
        // never read as a queue file by itself.
        private void TryDeleteTempFile(string path)
        {
            // Errors here are logged, not thrown, so the exception rethrown by WriteQueue is the
            // one the caller sees.
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                log.Error($"Cannot delete temporary queue file '{path}'", e);
            }
        }
    }
}
