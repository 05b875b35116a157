/*
 * Declares building a file from filebox creation data, then compressing that file to bytes under a
 * given file name.
 */
using Talvezo.DotNet.Models.FileboxCreation;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IFileboxGenerator<TFile, TData> where TData : FileboxCreationData
    {
        TFile GenerateFile(TData data);

        byte[] CompressFile(TFile file, string fileName);
    }
}
