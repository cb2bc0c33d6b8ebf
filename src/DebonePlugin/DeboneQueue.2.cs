/*
 * Keeps debone results that could not be sent in a text file in the plugin's data storage
 * directory, with one JSON-serialized DeboneResultDto per line. Each change reads the whole file,
 * edits the list in memory and writes it back under a lock held by this instance. Adding merges
 * into an existing entry with the same Date instead of appending a duplicate, and removing deletes
 * every entry with a given Date. Writes go to a temporary file that then replaces the queue file,
 * so a failed write leaves the old file in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.VELRERIA.DebonePlugin.Properties;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal class DeboneQueue
    {
        private const string QueueFileName = "debone_queue.txt";
        private const string TempFileExtension = ".tmp";

        private readonly object queueLock = new object();
        private readonly string dataPath;
        private readonly string filePath;

        private readonly string messageSender = Settings.Default.AlertSenderName;
        /// <summary>
        /// Used for the on-screen error shown when a queue line cannot be parsed.
        /// </summary>
        private readonly TimeSpan messageTimeSpan = TimeSpan.FromSeconds(Settings.Default.AlertWindowDurationInSeconds);

        public DeboneQueue()
        {
            dataPath = PluginContext.Integration.GetDataStorageDirectoryPath();
            filePath = Path.Combine(dataPath, QueueFileName);
        }

        public void AddDeboneData(DeboneResultDto deboneResultDto)
        {
            PluginContext.Log.Info("Start adding debone data to queue");
            
            try
            {
                // The lock spans read, merge and write, so two adds on this instance can't both
                // read the same file and lose one result.
                lock (queueLock)
                {
                    EnsureDirectoryExists();
                    var queueItems = ReadQueue();
                    // Example: a queued entry for a day with Amount 2.5, plus a new result for
                    // that day with Amount 1.2, leaves a single entry with Amount 3.7.
                    DeboneResultDto existingDeboneResult = queueItems.FirstOrDefault(x => x.Date == deboneResultDto.Date);
                    if (existingDeboneResult != null)
                        MergeSameItems(existingDeboneResult, deboneResultDto);
                    else
                        queueItems.Add(deboneResultDto);
                    WriteQueue(queueItems);
                }
                PluginContext.Log.Info("Debone data has been added to queue");
            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown, so the caller gets no signal that the
                // result was not stored.
                PluginContext.Log.Error("Cannot add debone data queue", exception);
            }
        }

        public List<DeboneResultDto> GetAllDeboneData()
        {
            PluginContext.Log.Info("Getting all debone data from queue");
            
            lock (queueLock)
            {
                // Returns a fresh list built from the file, so changes to it don't touch the
                // stored queue.
                return ReadQueue();
            }
        }

        public bool RemoveDeboneData(string date)
        {
            PluginContext.Log.Info("Removing debone data from queue after successful resend");
            if (string.IsNullOrWhiteSpace(date))
                return false;

            lock (queueLock)
            {
                if (!File.Exists(filePath))
                {
                    PluginContext.Log.Warn("Queue is already empty");
                    return false;
                }

                var queueItems = ReadQueue();
                // Removes every entry with this date; when nothing matches, it returns false
                // without rewriting the file.
                if (queueItems.RemoveAll(x => x.Date == date) == 0)
                {
                    PluginContext.Log.Warn("Queue is already empty");
                    return false;
                }

                WriteQueue(queueItems);
                PluginContext.Log.Info("Debone data has been removed from queue");
                return true;
            }
        }

        private List<DeboneResultDto> ReadQueue()
        {
            var queueItems = new List<DeboneResultDto>();
            
            if (!File.Exists(filePath))
                return queueItems;
            
            PluginContext.Log.Info("Reading queue file...");

            // Blank lines are skipped. A line that fails to parse is logged, shown to the user and
            // left out of the result, so the next write drops it from the file.
            foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                try
                {
                    var queueItem = JsonConvert.DeserializeObject<DeboneResultDto>(line);
                    if (queueItem != null)
                        queueItems.Add(queueItem);
                }
                catch (Exception exception)
                {
                    var message = "Cannot deserialize debone queue line: " + line;

                    PluginContext.Log.Error(message, exception);
                    PluginContext.Operations.AddErrorMessage(message, messageSender, messageTimeSpan);
                }
            }

            return queueItems;
        }

        private void WriteQueue(List<DeboneResultDto> queueItems)
        {
            EnsureDirectoryExists();
            
            string tempFilePath = filePath + TempFileExtension;
            // Each item becomes one line; an empty list writes an empty file rather than deleting
            // it.
            string[] lines = queueItems.Select(JsonConvert.SerializeObject).ToArray();

            try
            {
                PluginContext.Log.Info("Writing queue file...");
                // No byte order mark is written, and reading with Encoding.UTF8 accepts the file
                // either way.
                File.WriteAllLines(tempFilePath, lines, new UTF8Encoding(false));
                ReplaceFile(tempFilePath);
            }
            catch
            {
                TryDeleteTempFile(tempFilePath);
                // The temp file is removed first, then the original exception reaches the caller.
                throw;
            }
        }

        private void MergeSameItems(DeboneResultDto existing, DeboneResultDto newItem)
        {
            // Items are matched by ProductId: a known product has its Amount added, and an unknown
            // one is copied in as a new item, e.g. {A:3} plus {A:1, B:2} gives {A:4, B:2}.
            existing.Amount += newItem.Amount;
            if (existing.Items == null)
                existing.Items = new List<DeboneResultItemDto>();

            if (newItem.Items == null) return;
            foreach (var newDeboneItem in newItem.Items)
            {
                        var existingDeboneItem = existing.Items.FirstOrDefault(x => x.ProductId == newDeboneItem.ProductId);
                if (existingDeboneItem != null)
                    existingDeboneItem.Amount += newDeboneItem.Amount;
                else
                    existing.Items.Add(new DeboneResultItemDto
                    {
                        ProductId = newDeboneItem.ProductId,
                        Amount = newDeboneItem.Amount
                    });
            }
        }

        private void EnsureDirectoryExists()
        {
            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);
        }

        private void ReplaceFile(string tempFilePath)
        {
            // File.Replace needs the destination to exist, so the first write moves the temp file
            // into place instead; no backup copy is kept.
            if (File.Exists(filePath))
                File.Replace(tempFilePath, filePath, null);
            else
                File.Move(tempFilePath, filePath);
        }

        private void TryDeleteTempFile(string path)
        {
            // Errors here are only logged, so they can't replace the exception that WriteQueue
            // rethrows.
            try
            {
                PluginContext.Log.Info("Some writing issue occured, so trying to delete corrupted temporary queue file '" + path + "'");
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error("Cannot delete temporary queue file '" + path + "'", exception);
            }
        }
    }
}
