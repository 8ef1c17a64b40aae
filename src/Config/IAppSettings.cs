/*
 * Read-only source of the base URL that request addresses are built on.
 */
namespace Brivodex.AddIn.Core.Framework.Config;

public interface IAppSettings {
    string BrivodexApiUrl { get; }
}
