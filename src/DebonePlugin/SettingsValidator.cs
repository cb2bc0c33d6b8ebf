/*
 * Checks plugin settings at startup and turns the DeboningItems lines into item objects. Each
 * check throws FormatException naming the setting and its bad value instead of returning a status,
 * so the caller can stop startup with one catch.
 */
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal static class SettingsValidator
    {
        public static void ValidateGuid(string settingName, string value)
        {
            if (!Guid.TryParse(value, out _))
            {
                throw new FormatException(settingName + " GUID is incorrect '" + value + "'");
            }
        }

        /// <summary>
        /// Parses <see cref="Properties.Settings.DeboningItems"/> lines, one debone item per line:
        /// name;productId;coefficient, e.g. Chicken 4kg;942e79b6-4935-4355-b618-d02fad93b3f5;0.9.
        /// Throws on anything invalid, caller shows it in the front log.
        /// </summary>
        public static List<DeboningItem> ParseDeboningItems(IEnumerable<string> lines)
        {
            var deboningItems = new List<DeboningItem>();
            // A null list is treated as no lines, which then fails the empty check below.
            foreach (var line in lines ?? Array.Empty<string>())
            {
                // Parts after the third are ignored, and the name in the first part is not
                // checked.
                var parts = line.Split(';');
                if (parts.Length < 3)
                {
                    throw new FormatException($"Invalid DeboningItems value: '{line}'. Expected at least 3 values separated by ';'.");
                }

                if (!Guid.TryParse(parts[1], out _))
                {
                    throw new FormatException($"Invalid ProductId in DeboningItems value: '{line}'.");
                }

                // The coefficient is parsed with invariant culture, so "0.9" is read the same
                // whatever the terminal's locale; zero and negative values are rejected.
                if (!decimal.TryParse(parts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out var coefficient) || coefficient <= 0)
                {
                    throw new FormatException($"Invalid coefficient in DeboningItems value: '{line}'.");
                }

                // ProductId keeps the original string once it has parsed as a GUID.
                deboningItems.Add(new DeboningItem
                {
                    Name = parts[0],
                    ProductId = parts[1],
                    Coefficient = coefficient,
                });
            }

            if (deboningItems.Count == 0)
            {
                throw new FormatException("DeboningItems is empty.");
            }

            return deboningItems;
        }

        public static void ValidateSubstitutionRecordTime(string value)
        {
            // Requires hours, minutes and seconds in this exact pattern, e.g. "07:30:00" passes
            // while "07:30" fails for lacking seconds.
            if (!DateTime.TryParseExact(value, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw new FormatException("Invalid SubstitutionRecordTime value: '" + value + "'. Expected format: HH:mm:ss.");
            }
        }
    }
}
