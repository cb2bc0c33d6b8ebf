/*
 * Adds a Debone button to the plugins menu and runs the whole flow when it is clicked. The flow
 * asks for quantities, builds the result, confirms it with a summary, and then hands it to the
 * sender in the background. Disposing removes the button subscription.
 */
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal sealed class DeboneManager : IDisposable
    {
        internal const string UnknownUserName = "Unknown user";

        private readonly DeboneDataSender deboneDataSender;
        private readonly List<DeboningItem> deboningItems;
        /// <summary>
        /// Holds one popup row per deboning item, in the same order, each starting at 0 with a
        /// range of 0 to 999.
        /// </summary>
        private readonly List<(string name, int initialQuantity, int minimalQuantity, int maximumQuantity)> popupDeboneItems;
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        public DeboneManager(List<DeboningItem> deboningItems, DeboneDataSender deboneDataSender)
        {
            this.deboningItems = deboningItems;
            this.deboneDataSender = deboneDataSender;
            popupDeboneItems = deboningItems.Select(item => (item.Name, 0, 0, 999)).ToList();

            subscriptions.Add(
                PluginContext.Operations.AddButtonToPluginsMenu("Debone", DeboneButtonClicked)
            );
        }

        private void DeboneButtonClicked((Resto.Front.Api.UI.IViewManager WindowService, IReceiptPrinter ReceiptPrinter) x)
        {
            // The popup returns one quantity per row in row order, which is the order Build and
            // Summary rely on.
            var quantities = x.WindowService.ShowQuantityChangerPopup("Make boneless meat from", "", 0, 999, popupDeboneItems).ToList();
            var userName = PluginContext.Operations.GetCurrentUser()?.Name;
            // A null or empty user name falls back to UnknownUserName, so the result always
            // carries a name.
            if (string.IsNullOrEmpty(userName))
            {
                userName = UnknownUserName;
            }

            var deboneResultDto = DeboneCalculator.Build(deboningItems, quantities, DateTime.Now, userName);

            if (deboneResultDto == null)
            {
                x.WindowService.ShowClosePopup("No debone items selected", "");
                return;
            }

            var summary = DeboneCalculator.Summary(deboningItems, quantities, deboneResultDto.Amount);
            var confirmed = x.WindowService.ShowYesNoPopup("Confirm debone", summary, "Confirm", "Cancel");
            if (!confirmed)
            {
                return;
            }

            // Sending runs off the UI thread, and the sender's lock serializes overlapping sends.
            // The outcome arrives later as an alert.
            Task.Run(() => deboneDataSender.SendDeboneData(deboneResultDto));
            x.WindowService.ShowOkPopup("Total Deboned Meat", $"{DeboneCalculator.FormatKg(deboneResultDto.Amount)}\nSending to server, a message will show the result.");
        }

        public void Dispose()
        {
            subscriptions.Dispose();
        }
    }
}
