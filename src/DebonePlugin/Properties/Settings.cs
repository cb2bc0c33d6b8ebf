using System.Collections.Specialized;
using System.Configuration;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Properties
{
    /// <summary>
    /// The plug-in's settings, read from the applicationSettings section of its config file
    /// (App.config, shipped as Resto.Front.Api.VELRERIA.Debone.dll.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        public bool EnablePlugin => (bool)this[nameof(EnablePlugin)];

        [ApplicationScopedSetting]
        public string OrganizationId => (string)this[nameof(OrganizationId)];

        [ApplicationScopedSetting]
        public string StorageId => (string)this[nameof(StorageId)];

        [ApplicationScopedSetting]
        public string DebonedChickenId => (string)this[nameof(DebonedChickenId)];

        [ApplicationScopedSetting]
        public string DebonedChickenUomId => (string)this[nameof(DebonedChickenUomId)];

        /// <summary>Time of day, HH:mm:ss, given to each transformation document.</summary>
        [ApplicationScopedSetting]
        public string SubstitutionRecordTime => (string)this[nameof(SubstitutionRecordTime)];

        [ApplicationScopedSetting]
        public string TransportUrl => (string)this[nameof(TransportUrl)];

        [ApplicationScopedSetting]
        public string ApiKey => (string)this[nameof(ApiKey)];

        [ApplicationScopedSetting]
        public string AppId => (string)this[nameof(AppId)];

        [ApplicationScopedSetting]
        public string ClientSecret => (string)this[nameof(ClientSecret)];

        /// <summary>Milliseconds to wait before each document is created.</summary>
        [ApplicationScopedSetting]
        public int TimeoutBetweenRequests => (int)this[nameof(TimeoutBetweenRequests)];

        /// <summary>One whole product a line: name;productId;coefficient.</summary>
        [ApplicationScopedSetting]
        public StringCollection DeboningItems => (StringCollection)this[nameof(DeboningItems)];

        [ApplicationScopedSetting]
        public string AlertSenderName => (string)this[nameof(AlertSenderName)];

        [ApplicationScopedSetting]
        public int AlertWindowDurationInSeconds => (int)this[nameof(AlertWindowDurationInSeconds)];
    }
}
