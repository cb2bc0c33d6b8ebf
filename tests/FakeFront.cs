using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Resto.Front.Api.VELRERIA.DebonePlugin.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Tests
{
    /// <summary>
    /// Plays the POS front for one test: it sets PluginContext, records log lines, buttons, popups
    /// and alerts, and answers the quantity and yes/no popups with what the test gives.
    /// </summary>
    internal sealed class FakeFront : ILog, IOperationService, IIntegrationService, IViewManager, IUser, IDisposable
    {
        public const string Product1 = "942e79b6-4935-4355-b618-d02fad93b3f5";
        public const string Product2 = "3c4d5e6f-7a8b-4c9d-8e1f-2a3b4c5d6e7f";

        public readonly List<string> LogLines = new List<string>();
        public readonly Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> Buttons = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        public readonly List<string> Popups = new List<string>();
        public readonly BlockingCollection<string> Alerts = new BlockingCollection<string>();
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "debone-test-" + Guid.NewGuid());
        public int[] Quantities;
        public bool Confirm = true;
        public string Name { get; set; }

        public FakeFront(string transportUrl)
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
            var settings = Settings.Default;
            settings["EnablePlugin"] = true;
            settings["OrganizationId"] = "6f1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d";
            settings["StorageId"] = "0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4e";
            settings["DebonedChickenId"] = "1b2c3d4e-5f6a-4b7c-8d9e-0f1a2b3c4d5f";
            settings["DebonedChickenUomId"] = "2c3d4e5f-6a7b-4c8d-9e0f-1a2b3c4d5e6a";
            settings["SubstitutionRecordTime"] = "23:30:00";
            settings["TransportUrl"] = transportUrl;
            settings["ApiKey"] = FakeInventory.ApiKey;
            settings["AppId"] = "app";
            settings["ClientSecret"] = "secret";
            settings["TimeoutBetweenRequests"] = 0;
            settings["DeboningItems"] = new StringCollection { "Chicken 4kg;" + Product1 + ";0.9", "Chicken 3kg;" + Product2 + ";0.6" };
            settings["AlertSenderName"] = "Debone";
            settings["AlertWindowDurationInSeconds"] = 10;
        }

        public string QueueFile => Path.Combine(DataPath, DeboneQueue.QueueFileName);

        public void Click(string button, params int[] quantities)
        {
            Quantities = quantities;
            Buttons[button]((this, null));
        }

        /// <summary>The next front alert, as "error: text" or "notify: text".</summary>
        public string NextAlert()
        {
            Assert.True(Alerts.TryTake(out var alert, TimeSpan.FromSeconds(30)), "no alert shown");
            return alert;
        }

        public void Info(string message) => LogLines.Add("info: " + message);
        public void Warn(string message) => LogLines.Add("warn: " + message);
        public void Error(string message, Exception exception) => LogLines.Add("error: " + message + " " + exception?.Message);

        public IDisposable AddButtonToPluginsMenu(string buttonName, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            Buttons.Add(buttonName, x => callback(x));
            return Disposable.Create(() => Buttons.Remove(buttonName));
        }

        public IUser GetCurrentUser() => Name == null ? null : this;
        public void AddErrorMessage(string message, string sender, TimeSpan displayDuration) => Alerts.Add("error: " + message);
        public void AddNotificationMessage(string message, string sender, TimeSpan displayDuration) => Alerts.Add("notify: " + message);
        public string GetDataStorageDirectoryPath() => DataPath;

        public IReadOnlyList<int> ShowQuantityChangerPopup(string title, string subtitle, int minTotal, int maxTotal,
            IReadOnlyList<(string name, int initialQuantity, int minimalQuantity, int maximumQuantity)> items)
        {
            Assert.Equal(new[] { "Chicken 4kg", "Chicken 3kg" }, new[] { items[0].name, items[1].name });
            return Quantities;
        }

        public bool ShowYesNoPopup(string title, string message, string yesButtonText, string noButtonText)
        {
            Popups.Add(title + ": " + message);
            return Confirm;
        }

        public void ShowOkPopup(string title, string message) => Popups.Add(title + ": " + message);
        public void ShowClosePopup(string title, string message) => Popups.Add(title + ": " + message);

        public void Dispose()
        {
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
        }
    }
}
