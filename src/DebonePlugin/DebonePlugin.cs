/*
 * Serves as the plugin entry point. The constructor validates the settings and, if they pass,
 * wires the transport, file queue, alerts and sender together, then registers the DeboneManager
 * that owns the menu button. When the plugin is disabled or a setting is invalid, the constructor
 * logs the reason and returns with nothing registered, so Dispose only logs the stop. Everything
 * that needs cleanup is pushed onto a stack that Dispose empties.
 */
using Resto.Front.Api.Attributes;
using Resto.Front.Api.VELRERIA.DebonePlugin.Transport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.VELRERIA.DebonePlugin.Properties;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    [PluginLicenseModuleId(21117701)]
    public sealed class DebonePlugin : IFrontPlugin
    {
        /// <summary>
        /// Entries are popped in Dispose, so objects are released in reverse order of creation.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();
        private readonly string pluginName = Assembly.GetExecutingAssembly().GetName().Name;

        public DebonePlugin()
        {
            PluginContext.Log.Info("Initializing " + pluginName);

            if (!Settings.Default.EnablePlugin)
            {
                PluginContext.Log.Warn(pluginName + " DISABLED IN CONFIG FILE");
                return;
            }

            var settings = Settings.Default;

            List<Models.DeboningItem> deboningItems;
            FrontAlerts alerts;
            DeboneQueue queue;
            DeboneDataSender deboneDataSender;
            // Any exception from the checks below stops startup, and the reason goes to the front
            // log.
            try
            {
                SettingsValidator.ValidateGuid(nameof(settings.OrganizationId), settings.OrganizationId);
                SettingsValidator.ValidateGuid(nameof(settings.StorageId), settings.StorageId);
                SettingsValidator.ValidateGuid(nameof(settings.DebonedChickenId), settings.DebonedChickenId);
                SettingsValidator.ValidateGuid(nameof(settings.DebonedChickenUomId), settings.DebonedChickenUomId);
                SettingsValidator.ValidateSubstitutionRecordTime(settings.SubstitutionRecordTime);

                // A relative or malformed URL is rejected here, before any transport object is
                // built.
                if (!Uri.TryCreate(settings.TransportUrl, UriKind.Absolute, out _))
                {
                    throw new FormatException("TransportUrl is incorrect '" + settings.TransportUrl + "'");
                }

                // A missing DeboningItems setting yields null, which ParseDeboningItems treats as
                // no lines and then rejects as empty.
                deboningItems = SettingsValidator.ParseDeboningItems(settings.DeboningItems?.Cast<string>());
                PluginContext.Log.Info($"Settings are valid, {deboningItems.Count} deboning items");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(pluginName + " WON'T BE STARTED", e);
                return;
            }

            alerts = new FrontAlerts(PluginContext.Operations, settings.AlertSenderName, TimeSpan.FromSeconds(settings.AlertWindowDurationInSeconds));

            var transportManager = new TransportManager(
                new TransportApi(settings.TransportUrl, settings.ApiKey, settings.AppId, settings.ClientSecret, settings.OrganizationId, settings.TimeoutBetweenRequests),
                new TransportSettings
                {
                    OrganizationId = settings.OrganizationId,
                    StorageId = settings.StorageId,
                    DebonedChickenId = settings.DebonedChickenId,
                    DebonedChickenUomId = settings.DebonedChickenUomId,
                    SubstitutionRecordTime = settings.SubstitutionRecordTime,
                },
                PluginContext.Log);

            // The queue file lives in the plugin data storage directory, so queued debones outlast
            // a restart.
            queue = new DeboneQueue(PluginContext.Integration.GetDataStorageDirectoryPath(), PluginContext.Log, alerts);
            deboneDataSender = new DeboneDataSender(transportManager, queue, alerts, PluginContext.Log);

            // The DeboneManager constructor adds the menu button, so it is the only object pushed
            // for disposal.
            subscriptions.Push(new DeboneManager(deboningItems, deboneDataSender));
            PluginContext.Log.Info(pluginName + " started");
        }

        public void Dispose()
        {
            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();
                try
                {
                    // Remoting exceptions are swallowed so that the remaining entries still get
                    // disposed; any other exception ends the loop and propagates.
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    //when plugin is uninstalled : silence remoting exceptions
                }
            }
            PluginContext.Log.Info(pluginName + " stopped");
        }
    }
}
