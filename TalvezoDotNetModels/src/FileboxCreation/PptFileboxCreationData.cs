/*
 * Same four members as FileboxCreationData; only the type differs.
 */
namespace Talvezo.DotNet.Models.FileboxCreation
{
    public class PptFileboxCreationData : FileboxCreationData
    {
    }
}
