/*
 * Declares a lookup of whether a feature, given by name, is available.
 */
namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IFeaturesPermissions
    {
        bool HasFeature(string featureName);
    }
}
