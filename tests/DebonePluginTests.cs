using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.VELRERIA.DebonePlugin.Properties;
using Xunit;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Tests
{
    /// <summary>
    /// The jobs, through DebonePlugin as the front starts it, against a fake inventory service.
    /// </summary>
    public sealed class DebonePluginTests : IDisposable
    {
        private readonly FakeInventory inventory = new FakeInventory();
        private readonly FakeFront front;
        private DebonePlugin plugin;

        public DebonePluginTests()
        {
            front = new FakeFront(inventory.Url);
        }

        private DeboneResultDto[] Queue() => File.ReadAllLines(front.QueueFile).Select(JsonConvert.DeserializeObject<DeboneResultDto>).ToArray();

        [Fact]
        public void Start_ValidSettings_AddsDeboneButton_DisposeRemovesIt()
        {
            plugin = new DebonePlugin();
            Assert.Equal(new[] { "Debone" }, front.Buttons.Keys);

            plugin.Dispose();
            Assert.Empty(front.Buttons);
        }

        [Theory]
        [InlineData("EnablePlugin", false, "DISABLED IN CONFIG FILE")]
        [InlineData("StorageId", "not-a-guid", "StorageId GUID is incorrect")]
        [InlineData("SubstitutionRecordTime", "7:30", "Invalid SubstitutionRecordTime")]
        [InlineData("TransportUrl", "inventory", "TransportUrl is incorrect")]
        public void Start_DisabledOrInvalidSetting_AddsNoButton(string setting, object value, string logged)
        {
            Settings.Default[setting] = value;
            plugin = new DebonePlugin();

            Assert.Empty(front.Buttons);
            Assert.Contains(front.LogLines, line => line.Contains(logged));
        }

        [Fact]
        public void Click_ShowsConfirmTextAndTotal_AllZeroOrCancelSendsNothing()
        {
            plugin = new DebonePlugin();
            front.Click("Debone", 0, 0);
            front.Confirm = false;
            front.Click("Debone", 2, 0);

            Assert.Equal(new[] { "No debone items selected: ", "Confirm debone: Chicken 4kg x2\nTotal: 1.8 kg" }, front.Popups);
            Assert.Empty(inventory.Requests);
        }

        [Fact]
        public void Send_TokenCreatePost_ThenSuccessAlert()
        {
            front.Name = "Anna";
            plugin = new DebonePlugin();
            front.Click("Debone", 2, 3);

            Assert.Equal("Total Deboned Meat: 3.6 kg\nSending to server, a message will show the result.", front.Popups.Last());
            Assert.Equal("notify: Debone sent to server: 3.6 kg", front.NextAlert());
            Assert.Equal(new[] { "access_token", "create", "post doc1" }, inventory.Requests);
            var document = inventory.Documents.Single();
            Assert.Equal(Settings.Default.OrganizationId, (string)document["OrgId"]);
            Assert.Equal(Settings.Default.StorageId, (string)document["StorageId"]);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + "T23:30:00", (string)document["DateTime"]);
            Assert.Equal("Anna", (string)document["Comment"]);
            Assert.Equal(FakeFront.Product1 + " 2|" + FakeFront.Product2 + " 3", string.Join("|", document["Items"].Select(x => x["ProductId"] + " " + x["Amount"])));
            Assert.Equal(Settings.Default.DebonedChickenId, (string)document["ResultProductId"]);
            Assert.Equal(Settings.Default.DebonedChickenUomId, (string)document["ResultUomId"]);
            Assert.Equal(3.6m, (decimal)document["ResultAmount"]);
        }

        [Fact]
        public void Queue_ServiceDown_QueuesAndAlerts_NextDeboneResendsQueuedFirst()
        {
            plugin = new DebonePlugin();
            inventory.Down = true;
            front.Click("Debone", 1, 0);

            Assert.Equal("error: " + DeboneDataSender.QueuedMessage, front.NextAlert());
            var queued = Queue().Single();
            Assert.Equal(DeboneManager.UnknownUserName, queued.UserName);
            Assert.Equal(0.9m, queued.Amount);

            inventory.Down = false;
            inventory.Requests.Clear();
            front.Click("Debone", 0, 1);

            Assert.StartsWith("notify: Queued debone of " + queued.Date + " sent to server: 0.9 kg", front.NextAlert());
            Assert.Equal("notify: Debone sent to server: 0.6 kg", front.NextAlert());
            Assert.Equal(new[] { "access_token", "create", "post doc1", "access_token", "create", "post doc2" }, inventory.Requests);
            Assert.Equal(0.9m, (decimal)inventory.Documents[0]["ResultAmount"]);
            Assert.Empty(Queue());
        }

        [Fact]
        public void Queue_CreatedButNotPosted_KeepsDocumentId_OnlyPostedOnResend()
        {
            plugin = new DebonePlugin();
            inventory.FailingPosts = 1;
            front.Click("Debone", 1, 0);

            Assert.Equal("error: " + DeboneDataSender.NotPostedMessage, front.NextAlert());
            Assert.Equal("doc1", Queue().Single().DocumentId);

            inventory.Requests.Clear();
            front.Click("Debone", 1, 0);
            front.NextAlert();
            front.NextAlert();

            Assert.Equal(new[] { "access_token", "post doc1", "access_token", "create", "post doc2" }, inventory.Requests);
            Assert.Empty(Queue());
        }

        public void Dispose()
        {
            plugin?.Dispose();
            inventory.Dispose();
            front.Dispose();
        }
    }
}
