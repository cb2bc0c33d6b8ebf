/*
 * Entry point of the plugin. When it is enabled in settings, it validates the config and starts
 * one DeboneManager; otherwise it only logs a warning. Any validation or parsing error is logged,
 * and the plugin then stays loaded with nothing started. Dispose releases started objects in
 * reverse order of creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.VELRERIA.DebonePlugin.Properties;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    [
        PluginLicenseModuleId(21117701)
    ]
    public sealed class DebonePlugin : IFrontPlugin
    {
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();
        private readonly string pluginName = Assembly.GetExecutingAssembly().GetName().Name;
        
        public DebonePlugin()
        {
            PluginContext.Log.Info("Initializing " + pluginName);

            if (Settings.Default.EnablePlugin)
            {
                List<Models.DeboningItem> deboningItems;
                var validator = new SettingsValidator();
                
                try
                {
                    // The checks run in this order, and the first failing one throws, so later
                    // settings are not examined.
                    validator.ValidateStandAloneGuids();
                    validator.ValidateSubstitutionRecordTime();
                    deboningItems = validator.ParseDeboningItems();
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(pluginName + " WON'T BE STARTED", e);
                    return;
                }
                
                subscriptions.Push(new DeboneManager(deboningItems));
                PluginContext.Log.Info(pluginName + " started");
            }
            else
            {
                PluginContext.Log.Warn(pluginName + " DISABLED IN CONFIG FILE");
            }
        }
        
        public void Dispose()
        {
            // Pops in LIFO order. A RemotingException from one object is swallowed so the rest
            // still get disposed, while any other exception ends the loop.
            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (RemotingException)
                {
                    // Well, what can we do about it? Just ignore.
                }
            }
            PluginContext.Log.Info(pluginName + " stopped");
        }
    }
}
