/*
 * Declares applying report commands to a workbook, for one report or a list of reports, each
 * returning a bool.
 */
using System.Collections.Generic;
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IReportCommandsActivator<in T> where T : class
    {
        bool ApplyCommands(T workbook, List<ReportAndCommands> reports);
        bool ApplyCommands(T workbook, ReportAndCommands reportAndCommands);
    }
}
