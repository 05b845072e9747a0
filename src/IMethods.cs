namespace uCongress
{
    /// <summary>
    /// Platform calls the shared code makes through DependencyService.
    /// </summary>
    public interface IMethods
    {
        void FMCSubscribe(string topic);
        void FMCUnSubscribe(string topic);
        void KeepScreenOn(bool fl);
    }
}
