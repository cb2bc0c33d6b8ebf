using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Xunit;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Tests
{
    /// <summary>
    /// The rules the jobs rest on: parsing DeboningItems, merging same-day queue entries and
    /// skipping unreadable queue lines.
    /// </summary>
    public sealed class RulesTests : IDisposable
    {
        private readonly FakeFront front = new FakeFront("http://127.0.0.1");

        [Theory]
        [InlineData("Chicken;" + FakeFront.Product1)]
        [InlineData("Chicken;not-a-guid;0.9")]
        [InlineData("Chicken;" + FakeFront.Product1 + ";0.9kg")]
        [InlineData("Chicken;" + FakeFront.Product1 + ";0")]
        [InlineData(null)]
        public void ParseDeboningItems_InvalidLineOrNoLine_Throws(string line)
        {
            Assert.Throws<FormatException>(() => SettingsValidator.ParseDeboningItems(line == null ? null : new[] { line }));
        }

        [Fact]
        public void QueueAdd_MergesUnsentEntriesOfTheSameDay_Only()
        {
            var queue = new DeboneQueue(front.DataPath, front, new FrontAlerts(front, "Debone", TimeSpan.Zero));
            queue.Add(Result("2026-12-14", "Anna", 0.9m, FakeFront.Product1, 1));
            queue.Add(Result("2026-12-14", "Boris", 1.8m, FakeFront.Product1, 2));
            queue.Add(Result("2026-12-14", "Anna", 0.6m, FakeFront.Product2, 1));
            queue.Add(Result("2026-12-15", "Anna", 0.6m, FakeFront.Product2, 1));
            var created = Result("2026-12-14", "Anna", 0.6m, FakeFront.Product2, 1);
            created.DocumentId = "doc1";
            queue.Add(created);

            var entries = queue.GetAll();
            Assert.Equal(new[] { "2026-12-14", "2026-12-15", "2026-12-14" }, entries.Select(x => x.Date));
            Assert.Equal("Anna, Boris", entries[0].UserName);
            Assert.Equal(3.3m, entries[0].Amount);
            Assert.Equal(new[] { 3, 1 }, entries[0].Items.Select(x => x.Amount));
            Assert.Equal("doc1", entries[2].DocumentId);
            Assert.Equal(3, entries.Select(x => x.Id).Distinct().Count());
        }

        [Fact]
        public void QueueRead_SkipsAndAlertsUnreadableLines_AndKeepsIdsOfTheRest()
        {
            Directory.CreateDirectory(front.DataPath);
            File.WriteAllLines(front.QueueFile, new[] { "{not json", "", "{\"Date\":\"2026-12-14\",\"Amount\":0.9}" });
            var queue = new DeboneQueue(front.DataPath, front, new FrontAlerts(front, "Debone", TimeSpan.Zero));

            var id = queue.GetAll().Single().Id;

            Assert.Equal("error: Cannot read debone queue line: {not json", front.NextAlert());
            Assert.Equal(id, queue.GetAll().Single().Id);
            Assert.Empty(front.Alerts);
        }

        private static DeboneResultDto Result(string date, string userName, decimal amount, string productId, int count)
        {
            return new DeboneResultDto { Date = date, UserName = userName, Amount = amount, Items = new List<DeboneResultItemDto> { new DeboneResultItemDto { ProductId = productId, Amount = count } } };
        }

        public void Dispose()
        {
            front.Dispose();
        }
    }
}
