namespace Sysato.Module.Sys.Api
{
    using Moonlit.Configuration;

    /// <summary>
    /// Binds the "sysato:app" configuration section; it declares no properties yet.
    /// </summary>
    [ConfigurationProperties("sysato:app")]
    public class AppOptions
    {
    }
}
