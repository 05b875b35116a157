/*
 * Extends the shared function record with a constructor that copies Id and Name from an existing
 * one.
 */
using Talvezo.DotNet.ServerModels;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderFunctionData: FunctionDataBase
    {
        public ReportBuilderFunctionData()
        {

        }
        /// <summary>
        /// Only Name and Id are copied; a null baseData throws on the first access.
        /// </summary>
        public ReportBuilderFunctionData(FunctionDataBase baseData)
        {
            Name = baseData.Name;
            Id = baseData.Id;
        }
    }
}
