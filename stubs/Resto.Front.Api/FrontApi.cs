// Stand-in for the POS front's plug-in API (Resto.Front.Api), which no registry serves.
// It holds only the types and members the Debone plug-in uses; the front that loads plug-ins
// sets PluginContext and implements the services.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    /// <summary>The front constructs each plug-in class and disposes it when the plug-in stops.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        /// <summary>Disposing the returned object removes the button.</summary>
        IDisposable AddButtonToPluginsMenu(string buttonName, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IUser GetCurrentUser();
        void AddErrorMessage(string message, string sender, TimeSpan displayDuration);
        void AddNotificationMessage(string message, string sender, TimeSpan displayDuration);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Returns one quantity for each item, in the items' order.</summary>
        IReadOnlyList<int> ShowQuantityChangerPopup(string title, string subtitle, int minTotal, int maxTotal,
            IReadOnlyList<(string name, int initialQuantity, int minimalQuantity, int maximumQuantity)> items);
        bool ShowYesNoPopup(string title, string message, string yesButtonText, string noButtonText);
        void ShowOkPopup(string title, string message);
        void ShowClosePopup(string title, string message);
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>Names the licence module the front checks before it loads the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
