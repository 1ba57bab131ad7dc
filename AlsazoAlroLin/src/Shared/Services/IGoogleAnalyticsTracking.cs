/*
 * Extends diagnostics tracking with an Initialize step that takes an untyped context.
 */
namespace Alsazo.AlroLin.Shared.Services
{
    public interface IGoogleAnalyticsTracking : IDiagnosticsTracking
    {
        void Initialize(object context);
    }
}
