/*
 * Declares setting, removing and reading named custom properties on a generic file object; set and
 * remove return a bool.
 */
namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface ICustomPropertiesHandler<TFile>
        where TFile : class
    {
        bool SetCustomProperty(TFile file, string propertyName, object property);

        bool RemoveCustomProperty(TFile file, string propertyName);

        object GetCustomProperty(TFile file, string propertyName);
    }
}
