/*
 * Turns the quantities entered for each configured deboning item into one debone result and a
 * readable summary. Build and Summary both pair items with quantities by list index, so the two
 * lists must come in the same order. Build sums coefficient times quantity into the total amount.
 * FormatKg renders that total for the summary and for messages elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal static class DeboneCalculator
    {
        /// <summary>
        /// Throws when the counts differ, because pairing by index would otherwise match quantities
        /// to the wrong items.
        /// </summary>
        public static DeboneResultDto Build(IReadOnlyList<DeboningItem> deboningItems, IReadOnlyList<int> quantities, DateTime now, string userName)
        {
            if (quantities.Count != deboningItems.Count)
            {
                throw new ArgumentException($"Got {quantities.Count} quantities for {deboningItems.Count} deboning items", nameof(quantities));
            }

            var deboneDataItems = new List<DeboneResultItemDto>();
            decimal debonedAmount = 0m;

            for (var i = 0; i < deboningItems.Count; i++)
            {
                var quantity = quantities[i];
                if (quantity <= 0)
                {
                    continue;
                }
                // Each item adds coefficient × quantity, e.g. coefficient 0.9 with quantity 4 adds
                // 3.6, and a second item at 1.2 × 2 brings the total to 6.0.
                debonedAmount += deboningItems[i].Coefficient * quantity;
                deboneDataItems.Add(new DeboneResultItemDto { ProductId = deboningItems[i].ProductId, Amount = quantity });
            }

            // Returning null rather than an empty result tells the caller that no positive
            // quantity was entered.
            if (deboneDataItems.Count == 0)
            {
                return null;
            }

            return new DeboneResultDto
            {
                Date = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                UserName = userName,
                Amount = debonedAmount,
                Items = deboneDataItems,
            };
        }

        public static string Summary(IReadOnlyList<DeboningItem> deboningItems, IReadOnlyList<int> quantities, decimal amount)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < deboningItems.Count && i < quantities.Count; i++)
            {
                if (quantities[i] > 0)
                {
                    builder.Append(deboningItems[i].Name).Append(" x").Append(quantities[i]).Append('\n');
                }
            }
            builder.Append("Total: ").Append(FormatKg(amount));
            return builder.ToString();
        }

        public static string FormatKg(decimal amount)
        {
            // Shows up to three decimals with an invariant dot and drops trailing zeros: 6.0 gives
            // "6 kg" and 2.5 gives "2.5 kg".
            return amount.ToString("0.###", CultureInfo.InvariantCulture) + " kg";
        }
    }
}
