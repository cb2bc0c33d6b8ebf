namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal interface IAlerts
    {
        void Error(string message);
        void Notify(string message);
    }
}
