namespace BellaRia.Services
{
    /// <summary>
    /// Handed in by the platform through DependencyService.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string nomeEvento);
    }
}
