/*
 * Keeps a per-path record of file sync state in a local SQLite table, with one row per file path
 * holding its folder id, two timestamps, a sync status and a document id. Init opens or creates
 * the database file and must run before any other method, because every query goes through the
 * single connection it stores. Writes go through RunSqlWithParams, which wraps each statement in a
 * transaction and retries it. Lookups and deletes key on the Path column, which carries an index.
 * ShutDown releases the connection and connection pools at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace LormeVio.DB
{
   public class FilesDao : IFilesDao
   {
      /// <summary>
      /// Table name spliced into every SQL string; the column order set in Init is what
      /// GetFileByKey reads by ordinal.
      /// </summary>
      private readonly string _tableName = "files_sync_stats";

      /// <summary>
      /// Set by Init and shared by all queries; it stays null if Init fails before opening, and
      /// ShutDown disposes it.
      /// </summary>
      private SQLiteConnection _dbConnection;

      /// <summary>
      /// Returns true only when the file, connection, table and index are all ready; any failure
      /// there is logged and yields false rather than throwing.
      /// </summary>
      public bool Init(IAppContext appContext)
      {
         LogHelper.Info($"Initializing Files Dao");
         string path = "";
         SQLiteCommand createSqlCommand = null;
         bool retVal = false;

         try
         {
            path = Path.Combine(appContext.LocalSqlDatabasePath, appContext.LocalDBFileName);
            if (!File.Exists(path))
            {
               LogHelper.Info($"Creating SQLite file {path} for the first time.");
               // The directory is created before the file because SQLiteConnection.CreateFile
               // cannot create missing folders.
               Directory.CreateDirectory(appContext.LocalSqlDatabasePath);
               SQLiteConnection.CreateFile(path);
            }
            LogHelper.Info($"Opening connection to Sqlite database {path}");
            _dbConnection =
                         new SQLiteConnection("Data Source=" + path + ";Version=3;");

            _dbConnection.Open();
            LogHelper.Info($"Connection opened for {path}");

            // Modified and ModifiedStatus are declared DATETIME but hold Unix timestamps as
            // integers, which is how AddOrUpdate writes them and GetFileByKey reads them.
            createSqlCommand = new SQLiteCommand(
                          $"CREATE TABLE if not exists {_tableName}(" +
                          "[Id] INTEGER PRIMARY KEY AUTOINCREMENT, " +
                          "Path TEXT, " +
                          "FolderId TEXT, " +
                          "Modified DATETIME, " +
                          "ModifiedStatus DATETIME, " +
                          "Status INT default 0, " +
                          "DocumentId INT default 0); " +
                          $"CREATE INDEX if not exists Path_index ON {_tableName} (Path)"
                      , _dbConnection);

            createSqlCommand.ExecuteNonQuery();

            retVal = true;
         }
         catch (Exception ex)
         {
            ex.LogExceptionError($"Error opening/creating DB. {path}");
         }
         try
         {
            // Reuses the create command to add DocumentId to a table that lacks it; on a table
            // that already has the column the ALTER fails, and the empty catch below absorbs that.
            if (createSqlCommand != null)
            {
               createSqlCommand.CommandText = "ALTER TABLE " + _tableName + " ADD COLUMN DocumentId INT default 0;";
               createSqlCommand.ExecuteNonQuery();
            }
         }
         // ReSharper disable once EmptyGeneralCatchClause
         catch
         {
            // nothing to do - siliency
         }

         return retVal;
      }

      public void ShutDown()
      {
         try
         {
            LogHelper.Info("ShutDown the filesDao");
            // Null-conditional calls let ShutDown run even when Init never opened a connection.
            _dbConnection?.Close();
            _dbConnection?.Dispose();
            LogHelper.Info("Clear all pools");
            // Clearing the pools and then running the collector and pending finalizers lets pooled
            // or unreferenced SQLite objects be finalized before ShutDown returns.
            SQLiteConnection.ClearAllPools();
            LogHelper.Info("GC Collect");
            GC.Collect();
            GC.WaitForPendingFinalizers();
         }
         catch (Exception ex)
         {
            ex.LogExceptionWarn("FileDao->Shutdown");
         }
      }

      /// <summary>
      /// Returns the first row whose Path equals the argument exactly, or null when none matches;
      /// Path has no unique constraint, so any later duplicates are ignored.
      /// </summary>
      public IDBFile GetFileByKey(string path)
      {
         using (SQLiteCommand sqlcmd =
            new SQLiteCommand(
               $"SELECT * from {_tableName} " +
               $"WHERE [Path] = @Path", _dbConnection))
         {
            sqlcmd.Parameters.AddRange(new[] { new SQLiteParameter("@Path", path) });

            // This using statement has no braces and covers the whole if block below, so the
            // reader is disposed when the return inside the loop leaves it.
            using (SQLiteDataReader reader = sqlcmd.ExecuteReader())

            if (reader.HasRows)
            {
               while (reader.Read())
               {
                  // Ordinals follow the CREATE TABLE order: 0 Id, 1 Path, 2 FolderId, 3 Modified,
                  // 4 ModifiedStatus, 5 Status, 6 DocumentId; adding or reordering columns shifts
                  // these.
                  object dbFolderId = reader.GetValue(2);
                  // Status is read as an object so that a NULL becomes status 0 instead of
                  // throwing in a typed getter.
                  object dbStatus = reader.GetValue(5);
                  return new DBFile
                  {
                     Path = reader.GetString(1),
                     FolderId = dbFolderId != null && dbFolderId != DBNull.Value ? dbFolderId as string : null,
                     Modified = DateUtils.UnixTimestampToUtcDateTime(reader.GetInt64(3)),
                     ModifiedStatus = DateUtils.UnixTimestampToUtcDateTime(reader.GetInt64(4)),
                     Status = (SyncStatus)(dbStatus == DBNull.Value ? 0 : dbStatus.ToIntOrZero()),
                     DocumentId = reader.GetInt32(6)
                  };
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Errors are logged and swallowed, so a caller cannot tell whether the table was emptied.
      /// </summary>
      public void DeleteAll()
      {
         try
         {
            SQLiteCommand sqlcmd = new SQLiteCommand(
               $"DELETE from {_tableName}", _dbConnection);
            sqlcmd.ExecuteNonQuery();
         }
         catch (Exception ex)
         {
            ex.LogExceptionError("Error deleting DB");
         }
      }

      /// <summary>
      /// Looks up the path first, then inserts when it is absent or updates the existing row
      /// otherwise; the result is true when at least one row was affected.
      /// </summary>
      public bool AddOrUpdate(IDBFile file)
      {
         IDBFile existingFile = GetFileByKey(file.Path);

         if (existingFile == null)
            return RunSqlWithParams("INSERT INTO " + _tableName +
                                    " ([Path], [Modified], [ModifiedStatus], [FolderId], " +
                                    "[Status], [DocumentId])" +
                                    " VALUES (@Path, @Modified, @ModifiedStatus, @FolderId, @Status, @DocumentId)"
                                     , new[]
                                       {
                                          new SQLiteParameter("@Path", file.Path),
                                          new SQLiteParameter("@Modified", file.Modified.UnixTimestampLong()),
                                          new SQLiteParameter("@ModifiedStatus", file.ModifiedStatus.UnixTimestampLong()),
                                          new SQLiteParameter("@FolderId", file.FolderId),
                                          new SQLiteParameter("@Status", (int)file.Status),
                                          new SQLiteParameter("@DocumentId", file.DocumentId)
                                       }
            ) != 0;

         // A DocumentId of 0 or less never overwrites the stored one: with 42 stored and
         // file.DocumentId 0, the second UPDATE runs and 42 is kept, while file.DocumentId 7
         // replaces it.
         return file.DocumentId > 0
               ? RunSqlWithParams("UPDATE " + _tableName +
                                   " SET [Modified] = @Modified, [FolderId] = @FolderId, " +
                                   " [ModifiedStatus] = @ModifiedStatus, [Status]=@Status, " +
                                   "[DocumentId]=@DocumentId" +
                                   " WHERE [Path] = @Path"
                                   , new[]
                                       {
                                          new SQLiteParameter("@Path", file.Path),
                                          new SQLiteParameter("@Modified", file.Modified.UnixTimestampLong()),
                                          new SQLiteParameter("@Status", (int)file.Status),
                                          new SQLiteParameter("@FolderId", file.FolderId),
                                          new SQLiteParameter("@ModifiedStatus", file.ModifiedStatus.UnixTimestampLong()),
                                          new SQLiteParameter("@DocumentId", file.DocumentId)
                                       }
            ) != 0
               : RunSqlWithParams("UPDATE " + _tableName +
                                   " SET [Modified] = @Modified, [FolderId] = @FolderId, " +
                                   " [ModifiedStatus] = @ModifiedStatus, [Status]= @Status " +
                                   " WHERE [Path] = @Path"
                                   , new[]
                                       {
                                          new SQLiteParameter("@Path", file.Path),
                                          new SQLiteParameter("@Modified", file.Modified.UnixTimestampLong()),
                                          new SQLiteParameter("@Status", (int)file.Status),
                                          new SQLiteParameter("@FolderId", file.FolderId),
                                          new SQLiteParameter("@ModifiedStatus", file.ModifiedStatus.UnixTimestampLong())
                                       }
                    ) != 0;
      }

      /// <summary>
      /// Returns the number of rows the statement changed, or 0 when every attempt fails.
      /// </summary>
      private int RunSqlWithParams(string sql, SQLiteParameter[] parameters)
      {
         int recordsCount = 0;
         // The lambda returns true after a commit and false after logging an exception, and
         // Retry.DoWithRetry is given at most 10 tries with DateUtils.Seconds2 as the sleep
         // period.
         Retry.DoWithRetry(() =>
            {
               try
               {
                  // Each attempt builds a new command and transaction; the same parameters array
                  // is attached again, and a transaction disposed without Commit rolls back.
                  using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
                  using (SQLiteTransaction transaction = command.Connection.BeginTransaction())
                  {
                     command.Parameters.AddRange(parameters);
                     // recordsCount is captured by the lambda, so it holds the count from the last
                     // successful attempt.
                     recordsCount = command.ExecuteNonQuery();
                     transaction.Commit();
                     return true;
                  }
               }
               catch (Exception ex)
               {
                  ex.LogExceptionWarn("RunSqlWithParams error.");
               }
               return false;
            }, sleepPeriod: DateUtils.Seconds2, tryCount: 10);

         return recordsCount;
      }

      /// <summary>
      /// Returns false both when nothing was deleted and when an exception occurs.
      /// </summary>
      public bool DeleteByLocationAndFile(string file, string folderId)
      {
         try
         {
            LogHelper.Info("DeleteByLocationAndFile in FilesDao file=" + file + " folderId=" + folderId);
            // Matches a path equal to file or ending with a separator followed by file, when the
            // FolderId is equal. Any % or _ inside file also acts as a wildcard.
            return RunSqlWithParams("DELETE from " + _tableName +
                                    " WHERE ([Path] = @File OR [Path] LIKE @Path)" +
                                    " AND [FolderId] = @FolderId"
                                    , new[]
                                       {
                                          new SQLiteParameter("@File", file),
                                          new SQLiteParameter("@Path", "%" + Path.DirectorySeparatorChar + file),
                                          new SQLiteParameter("@FolderId", folderId)
                                       }
                    ) != 0;
         }
         catch (Exception ex)
         {
            ex.LogExceptionError($"Error deleting by location and file in local DB {file} {folderId}");
         }
         return false;
      }

      /// <summary>
      /// Returns true when at least one row was removed.
      /// </summary>
      public bool DeleteByDirectory(string path)
      {
         try
         {
            LogHelper.Info("DeleteByDirectory in FilesDao " + path);
            // Deletes the row equal to path and every row under path followed by a separator.
            // Any % or _ inside path acts as a wildcard.
            return RunSqlWithParams("DELETE from " + _tableName +
                                                 " WHERE [Path] = @Dir OR [Path] LIKE @Path"
                                                  , new[]
                                                    {
                                                       new SQLiteParameter("@Dir", path),
                                                       new SQLiteParameter("@Path", $"{path.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}%")
                                                    }
                    ) != 0;
         }
         catch (Exception ex)
         {
            ex.LogExceptionError($"Error deleting by directory in local DB {path}");
         }
         return false;
      }

      /// <summary>
      /// Removes only rows whose Path equals fileName exactly; rows beneath it as a directory stay.
      /// </summary>
      public bool Delete(string fileName)
      {
         try
         {
            LogHelper.Info("Delete in FilesDao " + fileName);
            return RunSqlWithParams("DELETE from " + _tableName +
                                                 " WHERE [Path] = @Path"
                                                  , new[]
                                                    {
                                                       new SQLiteParameter("@Path", fileName)
                                                    }
                    ) != 0;
         }
         catch (Exception ex)
         {
            ex.LogExceptionError($"Error deleting local DB {fileName}");
         }
         return false;
      }

      /// <summary>
      /// Moves every row still in the Query status back to NotStarted; it returns true when at
      /// least one row changed and false when none did or an error was logged.
      /// </summary>
      public bool ResetAllQueryDB()
      {
         try
         {
            LogHelper.Info("ResetAllQueryDB");
            int count = RunSqlWithParams(
               "UPDATE " + _tableName +
               " SET [Status] = @NewStatus " +
               " WHERE [Status] = @OldStatus"
               , new[]
                 {
                    new SQLiteParameter("@OldStatus", (int)SyncStatus.Query),
                    // NotStarted is the constant 0, which as an int would pick the (name, DbType)
                    // constructor and leave the value NULL; as an object it is the value.
                    new SQLiteParameter("@NewStatus", (object)(int)SyncStatus.NotStarted)
                 }
            );
            LogHelper.Info($"ResetAllQueryDB -> count={count}");
            return count != 0;
         }
         catch (Exception ex)
         {
            ex.LogExceptionError("Error ResetAllQueryDB");
         }
         return false;
      }
   }
}
