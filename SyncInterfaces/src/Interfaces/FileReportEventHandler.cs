/*
 * Delegate type for callbacks that receive a list of file reports.
 */
using System.Collections.Generic;
using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces
{
    public delegate void FileReportEventHandler(List<FileReport> filesList);
}
