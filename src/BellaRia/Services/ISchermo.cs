namespace BellaRia.Services
{
    /// <summary>
    /// The screen service that the platform hands in through DependencyService.
    /// </summary>
    public interface ISchermo
    {
        void ForceLandscape();
        void ForcePortrait();
        void Ripristina();
        string GetVersion();
        int GetBuild();
    }
}
