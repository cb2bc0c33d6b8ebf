/*
 * Adapts the front's operation service to IAlerts: Error shows an error message and Notify shows a
 * notification, both using the sender name and display duration given at construction.
 */
using System;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal sealed class FrontAlerts : IAlerts
    {
        private readonly IOperationService operations;
        private readonly string sender;
        private readonly TimeSpan duration;

        public FrontAlerts(IOperationService operations, string sender, TimeSpan duration)
        {
            this.operations = operations;
            this.sender = sender;
            this.duration = duration;
        }

        public void Error(string message)
        {
            operations.AddErrorMessage(message, sender, duration);
        }

        public void Notify(string message)
        {
            operations.AddNotificationMessage(message, sender, duration);
        }
    }
}
