/*
 * Holds the service base URL, fixed at construction, onto which API paths are appended.
 */
namespace Brivodex.AddIn.Core.Framework.Config;

public class AppSettings : IAppSettings {
    public AppSettings(string brivodexApiUrl) {
        BrivodexApiUrl = brivodexApiUrl;
    }

    public string BrivodexApiUrl { get; }
}
