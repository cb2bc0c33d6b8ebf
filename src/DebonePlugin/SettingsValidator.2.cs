/*
 * Checks plugin settings at startup and turns the deboning item list into DeboningItem objects.
 * Each check throws FormatException at the first bad value and puts that value in the message. The
 * plugin's constructor catches it and leaves the plugin unstarted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.VELRERIA.DebonePlugin.Properties;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal class SettingsValidator
    {
        #region Config validation

        public void ValidateStandAloneGuids()
        {
            PluginContext.Log.Info("Start validating GUIDs from config file");

            if (!IsValidGuid(Settings.Default.OrganizationId))
                throw new FormatException("OrganizationId GUID is incorrect '" + Settings.Default.OrganizationId + "'");

            if (!IsValidGuid(Settings.Default.StorageId))
                throw new FormatException("StoreId GUID is incorrect '" + Settings.Default.StorageId + "'");

            if (!IsValidGuid(Settings.Default.DebonedChickenId))
                throw new FormatException("DebonedChickenId GUID is incorrect '" + Settings.Default.DebonedChickenId + "'");

            if (!IsValidGuid(Settings.Default.DebonedChickenUomId))
                throw new FormatException("DebonedChickenUomId GUID is incorrect '" + Settings.Default.DebonedChickenUomId + "'");

            PluginContext.Log.Info("Validating GUIDs has been done successfully");
        }

        public List<DeboningItem> ParseDeboningItems()
        {
            PluginContext.Log.Info("Start parsing deboning items from config file");
            var result = new List<DeboningItem>();

            // Each entry has the form Name;ProductId;Coefficient, and any parts after the third
            // are ignored; e.g. a coefficient part of 0.35 gives Coefficient 0.35.
            foreach (string configValue in Settings.Default.DeboningItems)
            {
                string[] parts = configValue.Split(';');
                
                // Fewer than three parts, such as a name with no coefficient, fails before any
                // field is parsed.
                if (parts.Length < 3)
                    throw new FormatException($"Invalid DeboningItems value: '{configValue}'. Expected at least 3 values separated by ';'.");

                if (!Guid.TryParse(parts[1], out _))
                    throw new FormatException($"Invalid ProductId in DeboningItems value: '{configValue}'.");

                // Parsed with the invariant culture, so the decimal separator is a dot whatever
                // the machine's locale. NumberStyles.Number also accepts a sign and thousands
                // separators, so 1,250.5 reads as 1250.5.
                if (!decimal.TryParse(parts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out var coefficient))
                    throw new FormatException($"Invalid coefficient in DeboningItems value: '{configValue}'.");
                
                // ProductId keeps the original text; the Guid parse above only checks it.
                result.Add(new DeboningItem
                {
                    Name = parts[0],
                    ProductId = parts[1],
                    Coefficient = coefficient
                });
            }
            
            PluginContext.Log.Info("Parsing deboning items has been done successfully");
            return result;
        }

        public void ValidateSubstitutionRecordTime()
        {
            string configValue = Settings.Default.SubstitutionRecordTime;
            
            // Checks only the format: HH needs two digits in 24-hour time, so 23:30:00 passes and
            // 9:30:00 fails; the parsed value is discarded.
            if (!DateTime.TryParseExact(configValue, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                throw new FormatException($"Invalid SubstitutionRecordTime value: '{configValue}'. Expected format: HH:mm:ss.");
        }

        #endregion

        #region AdditionalValidators

        private bool IsValidGuid(string value) => Guid.TryParse(value, out _);

        #endregion
    }
}
