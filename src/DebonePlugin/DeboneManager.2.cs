/*
 * Adds a Debone button to the plugins menu and turns the quantities a user enters into a debone
 * result. A click shows one counter per configured item (0 to 999) and weighs each nonzero count
 * by that item's coefficient. After the user confirms, the result goes to a background send and
 * the total is shown. The current user is tracked through a notification subscription, and both
 * subscriptions are released together on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal sealed class DeboneManager : IDisposable
    {
        private readonly List<DeboningItem> deboningItems;

        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private readonly DeboneDataSender deboneDataSender = new DeboneDataSender();
        
        /// <summary>
        /// Built once in the constructor in the same order as deboningItems, so the counts the
        /// popup returns line up with that list by index.
        /// </summary>
        private readonly List<(string itemName, int min, int value, int max)> popupDeboneItems = new List<(string itemName, int min, int value, int max)>();
        private readonly ExtendedInputDialogSettings dialogSettings = new ExtendedInputDialogSettings();
        
        private decimal debonedAmount;
        private IUser currentUser;
        
        public DeboneManager(List<DeboningItem> deboningItems)
        {
            this.deboningItems = deboningItems;
            dialogSettings.NumericInputMode = NumericInputMode.Decimal;
            dialogSettings.TabTitleNumericString = "Decimal";
            
            deboningItems.ForEach(deboningItem =>
            {
                popupDeboneItems.Add((deboningItem.Name, 0, 0, 999));
            });
            
            subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                "Debone",
                DeboneButtonClicked
            ));

            subscriptions.Add(
                PluginContext.Notifications.CurrentUserChanged
                    .Subscribe(user => currentUser = user));
        }

        private void DeboneButtonClicked((IViewManager viewManager, IReceiptPrinter _) x)
        {
            // Reset on each click because the field accumulates across the loop below.
            debonedAmount = 0;

            var items = new List<DeboneResultItemDto>();
            var details = string.Empty;

            List<int> inputResult =
                x.viewManager.ShowQuantityChangerPopup("Make boneless meat from", "", 0, 999, popupDeboneItems).ToList();

            for (int i = 0; i < deboningItems.Count; i++)
            {
                int amount = inputResult[i];
                if (amount == 0) continue;

                // Example: a coefficient of 0.35 and a count of 4 add 1.40 kg to the total.
                decimal weightKg = deboningItems[i].Coefficient * amount;
                debonedAmount += weightKg;

                details += $"{deboningItems[i].Name} x{amount}\n";

                items.Add(new DeboneResultItemDto
                {
                    ProductId = deboningItems[i].ProductId,
                    Amount = amount
                });
            }

            // Reached when every count is zero or the chosen items' coefficients sum to zero;
            // nothing is sent in that case.
            if (debonedAmount == 0)
            {
                x.viewManager.ShowClosePopup("No debone items selected", "");
                return;
            }

            if (!x.viewManager.ShowYesNoPopup("Confirm debone", details, "Confirm", "Cancel"))
                return;

            // The yyyy-MM-dd Date is the queue's merge and removal key, so all queued results of
            // one day share a single entry.
            var newDeboneItem = new DeboneResultDto
            {
                Date = DateTime.Now.ToString("yyyy-MM-dd"),
                UserName = currentUser.Name,
                Amount = debonedAmount,
                Items = items
            };

            // Sent off the UI thread so the popup below appears without waiting for the network or
            // the queue file.
            Task.Run((() => deboneDataSender.SendDeboneData(newDeboneItem)));

            x.viewManager.ShowOkPopup("Total Deboned Meat", $"{debonedAmount} kg");
        }
        
        public void Dispose() => subscriptions.Dispose();
    }
}
