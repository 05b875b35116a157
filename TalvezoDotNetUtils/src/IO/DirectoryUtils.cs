/*
 * Path helpers for temporary, user and program folders, unique and numbered names, path
 * normalization, recursive listing and best-effort deletion. The numbered-name methods double the
 * braces in a path, add the " ({0})" index pattern, and pass it with an existence check to
 * GetNextFileOrDir, which searches for a free index; NextAvailableDirName also creates the
 * directory it returns. GetFilesOrDirsRecursive walks a directory tree with an explicit stack,
 * filters by glob and regex, and can record a result per path in a dictionary the caller supplies.
 * Path comparison and parent lookups go through NormalizePath, which resolves a path to a full
 * local path with no trailing separator.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talvezo.DotNet.Utils.IO
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// Match-all search pattern, used for directories in the no-filter overload of
        /// GetFilesOrDirsRecursive and for files in DeleteDirectoryRecursive; it is a public
        /// non-readonly field, so assigning it changes both.
        /// </summary>
        public static string WILDCARD = "*.*";

        public static string NextAvailableFileInTemp(string prefix, string ext)
        {
            // Builds "<temp>\<prefix>_<random name><ext>" and passes it to NextAvailableFilename,
            // which returns it unchanged unless a file already has that name.
            // Path.GetExtension(ext) keeps only a dotted extension: ".json" stays ".json", but
            // "json" without a dot yields an empty extension. A null prefix gives a name starting
            // with "_". No file is created.
            string path = Path.Combine(Path.GetTempPath(), prefix + "_" + Path.GetRandomFileName() + Path.GetExtension(ext));
            return NextAvailableFilename(path);
        }

        public static string CurrentUserLocalApplicationPath()
        {
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return appPath;
        }

        public static string CurrentUserFolderPath()
        {
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return appPath;
        }

        public static string GetUserDownloadFolderPath()
        {
            // Reads USERPROFILE directly and appends a backslash-separated "\Downloads"; if the
            // variable is unset, the concatenation yields just "\Downloads". GetUserDownloadFolder
            // builds a comparable path from the UserProfile special folder with Path.Combine.
            return Environment.GetEnvironmentVariable("USERPROFILE") + @"\Downloads";
        }

        public static string GetUnqiueFileName(String dirOnly, string prefix = "")
        {
            // Only computes a path of the form dirOnly\<prefix><guid> with no extension; nothing
            // is created on disk.
            var uniqueFileName = prefix + Guid.NewGuid().ToString();
            return Path.Combine(dirOnly, uniqueFileName);
        }

        public static string GetAndCreateUniqueTempDir()
        {
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Created right away, so the returned folder exists when the caller gets it; the GUID
            // name keeps it apart from other temp folders.
            Directory.CreateDirectory(tempDir);
            return tempDir;
        }
         
        public static string GetAndCreateUniqueTempDirAndFile()
        {
            // The new folder is created but the file path inside it is not; the caller creates the
            // file.
            return Path.Combine(GetAndCreateUniqueTempDir(), Guid.NewGuid().ToString());
        }

        public static string GetProgramFilesX86()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }

        public static string GetProgramFiles()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }

        public static string GetCommonProgramFiles()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
        }

        public static string GetUserDownloadFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public static string GetUserDesktopFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }
         
        public static bool IsFolderPartOfFolder(string dir1, string dir2)
        {
            DirectoryInfo d1 = new DirectoryInfo(dir1);
            DirectoryInfo d2 = new DirectoryInfo(dir2);

            // Check if d1 is a parent (direct or indirect) of d2
            bool isChild = false;
            // Walks up d2's ancestors and stops at the first whose full path equals d1's, so
            // nesting at any depth gives true. dir1 equal to dir2 gives false because the walk
            // starts at d2's parent. The == is an ordinal, case-sensitive match, so paths
            // differing only in case give false.
            while (d2.Parent != null)
            {
                if (d2.Parent.FullName == d1.FullName)
                {
                    isChild = true;
                    break;
                }
                d2 = d2.Parent;
            }

            return isChild;
        }


        public static string NextAvailableDirInTemp(string prefix)
        {
            // Random-name directory under temp; NextAvailableDirName then creates it, adding a
            // number only if a folder of that name already exists.
            string path = Path.Combine(Path.GetTempPath(), prefix + "_" + Path.GetRandomFileName());
            return NextAvailableDirName(path);
        }

        /// <summary>
        /// Existence check that lets GetNextFileOrDir serve both files (File.Exists) and
        /// directories (Directory.Exists).
        /// </summary>
        public delegate bool ObjectExistsDelegate(string path);

        /// <summary>
        /// Suffix added to a path to number it; index 2 turns "report.txt" into "report (2).txt".
        /// Paths have their braces doubled before it is added, so string.Format substitutes only
        /// this placeholder.
        /// </summary>
        static readonly string numberPattern = " ({0})";
        public static string NextAvailableDirName(string path)
        {
            ObjectExistsDelegate pathExists = new ObjectExistsDelegate(name => Directory.Exists(name));
            // The finally block runs on both return paths: a free name is created as given,
            // otherwise the numbered name found by GetNextFileOrDir is created. Unlike
            // NextAvailableDirectoryName, the number always goes at the end, so "data.v1" becomes
            // "data.v1 (1)".
            try
            {
                if (!pathExists(path))
                {
                    return path;
                }

                // Try with the first filename format
                path = GetNextFileOrDir(path.Replace("{", "{{").Replace("}", "}}") + numberPattern, pathExists);
            }
            finally
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>The folders under root (root itself included), with no filters.</summary>
        public static List<string> GetFilesOrDirsRecursive(this string root, bool recursive = true)
        {
            // filesMode false makes the result a list of directories, and WILDCARD as the pattern
            // means every subdirectory is entered.
            return GetFilesOrDirsRecursive(root, WILDCARD, null, null, false, null, recursive);
        }

        /// <summary>
        /// Depth-first walk using a stack instead of recursion. In directory mode each visited
        /// directory whose full path passes the regexes is listed; in files mode the files matching
        /// filesSearchPatterns in each visited directory are listed instead. searchPattern only
        /// limits which subdirectories are entered; root is always visited.
        /// </summary>
        public static List<string> GetFilesOrDirsRecursive(this string root, string searchPattern, string includeRegEx, string excludeRegEx,
            bool filesMode, List<string> filesSearchPatterns, bool recursive = true, Dictionary<string, MultiParamResult> logReport = null,
            bool filesSearchPatternIncludeDirsOnly = false)
        {
            var retVal = new List<string>();
            // LIFO order: the subdirectories of a folder are visited in reverse of the order
            // GetDirectories returned them, and the result is not sorted. 50 is only the initial
            // capacity.
            Stack<string> stack = new Stack<string>(50);
            Regex regexInclude = null;
            Regex regexExclude = null;

            // Both regexes are case-insensitive and are matched against the full path of a
            // directory or file, not just its name; a null or empty pattern turns that filter off.
            if (!string.IsNullOrEmpty(includeRegEx))
                regexInclude = new Regex(includeRegEx, RegexOptions.IgnoreCase);

            if (!string.IsNullOrEmpty(excludeRegEx))
                regexExclude = new Regex(excludeRegEx, RegexOptions.IgnoreCase);

            // A path is kept when it matches the include regex (or none is set) and does not match
            // the exclude regex, so exclude wins when both match. With include "src" and exclude
            // "obj", C:\p\src is kept and C:\p\src\obj is dropped.
            bool ShouldInclude(string currentDir)
            {
                bool included = regexInclude == null || regexInclude.IsMatch(currentDir);
                bool excluded = regexExclude != null && regexExclude.IsMatch(currentDir);
                return included && !excluded;
            }


            LogHelper.Debug("Folder " + root);

            // A missing root is recorded in logReport before the throw, so callers passing a
            // report see the reason even though the exception has no custom message.
            if (!Directory.Exists(root))
            {
                if (logReport != null) logReport[root] = MultiParamResult.Create(false, "Does not exists");
                throw new ArgumentException();
            }

            stack.Push(root);

            while (stack.Count > 0)
            {
                string currentDir = stack.Pop();

                // Exclusion only hides the directory from the result; its subdirectories are still
                // pushed and can be listed.
                if (!filesMode && ShouldInclude(currentDir))
                {
                    retVal.Add(currentDir);
                }

                string[] subDirs = null;

                try
                {
                    // With recursive false, subDirs stays null, so only root is processed.
                    if (recursive)
                    {
                        subDirs = Directory.GetDirectories(currentDir, searchPattern);
                    }
                    // Marks the directory as read successfully; a later failure in files mode
                    // overwrites this entry.
                    if (logReport != null) logReport[currentDir] = MultiParamResult.Create(true, null);
                }
                catch (Exception e)
                {
                    string failMessage = e.LogExceptionError("GetFilesOrDirsRecursive");
                    if (logReport != null) logReport[currentDir] = MultiParamResult.Create(false, failMessage);

                    // A directory whose subdirectories cannot be listed, for example because
                    // access is denied, is skipped entirely: its files are not listed and nothing
                    // below it is visited.
                    continue;
                }

                if (filesMode)
                {
                    // Case-insensitive set, so a file matched by several patterns, such as "*.cs"
                    // and "*.*", is listed once.
                    HashSet<string> filesSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

                    try
                    {
                        // filesSearchPatterns has to be non-null in files mode; otherwise the
                        // foreach throws and the catch below handles it like any listing failure.
                        foreach (var filesPattern in filesSearchPatterns)
                        {
                            var files = Directory.GetFiles(currentDir, filesPattern);
                            if (files.Length > 0)
                            {
                                // In this mode the result holds directories that contain a match,
                                // not files: the first pattern with any hit adds the folder of
                                // that file, which is currentDir, and the remaining patterns are
                                // skipped.
                                if (filesSearchPatternIncludeDirsOnly)
                                {
                                    // Add only the directory of the first found file
                                    string dir = Path.GetDirectoryName(files.FirstOrDefault());
                                    if (dir != null) filesSet.Add(dir);
                                    break;
                                }
                                else
                                {
                                    filesSet.UnionWith(files);
                                }

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string failMessage = e.LogExceptionError("Files mode Exception");
                        if (logReport != null) logReport[currentDir] = MultiParamResult.Create(false, failMessage);

                        // This continue also skips pushing subDirs, so a failure while listing
                        // files leaves the whole subtree below currentDir unvisited.
                        continue;
                    }

                    foreach (var file  in filesSet)
                    {
                        try
                        {
                            // The regexes apply here to each file's full path, or to the directory
                            // path when filesSearchPatternIncludeDirsOnly is set; in files mode
                            // the visited directories themselves are not filtered.
                            if (!ShouldInclude(file)) continue;
                            FileInfo fileInfo = new FileInfo(file);
                            retVal.Add(fileInfo.FullName);

                            if (logReport != null) logReport[fileInfo.FullName] = MultiParamResult.Create(true, null);
                        }
                        catch (Exception e)
                        {
                            string failMessage = e.LogExceptionError("Files mode Exception");
                            if (logReport != null)
                                logReport[file] = MultiParamResult.Create(false, failMessage);
                        }
                    }
                }

                if (recursive && subDirs != null)
                {
                    foreach (var str in subDirs)
                    {
                        stack.Push(str);
                    }
                }
            }

            return retVal;
        }

        public static string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static string DirectoryEnsureBackslash(this string path)
        {
            // The result ends with exactly one backslash whatever the platform separator, because
            // NormalizePath has already trimmed any trailing separators.
            return NormalizePath(path) + @"\";
        }

        public static string GetParentDir(string path)
        {
            // Normalizing first removes the trailing separator, so "C:\a\b\" yields "C:\a" rather
            // than "C:\a\b".
            return Path.GetDirectoryName(NormalizePath(path));
        }

        /// <summary>
        /// For a root such as "C:\" or a null path, GetDirectoryName returns null, and the ?.
        /// passes that null through.
        /// </summary>
        public static string GetDirectoryNameUnix(string path)
        {
            // Get the directory part of the path
            var directory = Path.GetDirectoryName(path);
            // Replace backslashes with forward slashes if needed
            return directory?.Replace('\\', '/');
        }

        public static string NormalizeAndReplaceToUnixSlashes(string str)
        {
            // Each run of one to four forward or backward slashes becomes a single "/", so
            // "a\\b//c" becomes "a/b/c". A run of five becomes "//" (four, then one), and a mixed
            // "\/" also becomes "//" because the two alternatives never match together.
            return Regex.Replace(str, @"/{1,4}|\\{1,4}", "/");
        }
        public static string NormalizePathUnix(string str)
        {
            var retVal =  Regex.Replace(str, @"/{1,4}|\\{1,4}", "/");
            // Same collapsing as NormalizeAndReplaceToUnixSlashes, then every trailing "/" is
            // removed, so "/" alone becomes an empty string.
            return retVal.TrimEnd('/');
        }

        public static bool IsSamePath(this string path1, string path2)
        {
            // Fast path on the raw strings; only when they differ are both normalized, which
            // resolves "." and ".." segments, trailing separators and file URIs. Any failure
            // there, such as a relative path, is logged as a warning and reported as not the same.
            if (StringUtils.CmpNoCase(path1, path2))
            {
                return true;
            }

            try
            {
                return StringUtils.CmpNoCase(NormalizePath(path1), NormalizePath(path2));
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("IsSamePath path1="+path1 + " path2="+path2);
            }

            return false;
        }

        public static DateTime GetDirectoryCreateTimeUtc(String path)
        {
            return Directory.GetCreationTimeUtc(path);
        }

        /// <summary>
        /// Best-effort delete that never throws: every file below dir is deleted first, one at a
        /// time, so one locked file does not stop the rest; then each top-level subdirectory and
        /// finally dir itself are deleted recursively. Every failure is swallowed, so the caller
        /// can only learn the outcome by checking Directory.Exists afterwards.
        /// </summary>
        public static void DeleteDirectoryRecursive(String dir)
        {
            try
            {
                foreach (var f in Directory.GetFiles(dir, WILDCARD, SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }

                foreach (var f in Directory.GetDirectories(dir))
                {
                    try
                    {
                        Directory.Delete(f, true);
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }

                try
                {
                    Directory.Delete(dir, true);
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        public static String GetParentFolderUnix(string path)
        {
            // Cuts at the last '/', so "a/b/c" gives "a/b" and "/a" gives "". A path with no '/'
            // makes LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
            return path.Substring(0, path.LastIndexOf('/'));
        }

        public static string NextAvailableFilename(string path)
        {
            // Short-cut if path does not exist at all
            ObjectExistsDelegate pathExists = new ObjectExistsDelegate(name => File.Exists(name));
            if (!pathExists(path))
                return path;
            // Braces are doubled so string.Format keeps them literal. For an existing
            // "C:\t\report.txt" the pattern becomes "C:\t\report ({0}).txt", and the result is
            // "C:\t\report (1).txt" if that name is free. Nothing is created on disk.
            path = path.Replace("{", "{{").Replace("}", "}}");

            // If path has extension then insert the number pattern just before the extension and return next filename
            if (Path.HasExtension(path))
                return GetNextFileOrDir(path.Insert(path.LastIndexOf(Path.GetExtension(path)), numberPattern), pathExists);

            // Otherwise just append the pattern to the path and return next filename
            return GetNextFileOrDir(path + numberPattern, pathExists);
        }


        /// <summary>
        /// Directory counterpart of NextAvailableFilename: checks Directory.Exists and creates
        /// nothing. A dotted folder name counts as having an extension, so "logs.old" becomes "logs
        /// (1).old".
        /// </summary>
        public static string NextAvailableDirectoryName(string path)
        {
            // Short-cut if path does not exist at all
            ObjectExistsDelegate pathExists = new ObjectExistsDelegate(name => Directory.Exists(name));
            if (!pathExists(path))
                return path;
            path = path.Replace("{", "{{").Replace("}", "}}");

            // If path has extension then insert the number pattern just before the extension and return next filename
            if (Path.HasExtension(path))
                return GetNextFileOrDir(path.Insert(path.LastIndexOf(Path.GetExtension(path)), numberPattern), pathExists);

            // Otherwise just append the pattern to the path and return next filename
            return GetNextFileOrDir(path + numberPattern, pathExists);
        }

        /// <summary>
        /// Same index search as GetNextFileOrDir, with File.Exists fixed as the check.
        /// </summary>
        static string GetNextFilename(string pattern)
        {
            string tmp = string.Format(pattern, 1);
            if (tmp == pattern)
                throw new ArgumentException("The pattern must include an index place-holder", "pattern");

            if (!File.Exists(tmp))
                return tmp; // short-circuit if no matches

            int min = 1, max = 2; // min is inclusive, max is exclusive/untested

            while (File.Exists(string.Format(pattern, max)))
            {
                min = max;
                max *= 2;
            }

            while (max != min + 1)
            {
                int pivot = (max + min) / 2;
                if (File.Exists(string.Format(pattern, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            return string.Format(pattern, max);
        }

        /// <summary>
        /// Finds a free index for a pattern that contains {0}; any other braces in the pattern must
        /// already be doubled.
        /// </summary>
        static string GetNextFileOrDir(string pattern, ObjectExistsDelegate objectExistsDelegate)
        {
            string tmp = string.Format(pattern, 1);
            // Formatting with 1 and getting the pattern back unchanged means there is no {0}, in
            // which case every index would give the same name.
            if (tmp == pattern)
                throw new ArgumentException("The pattern must include an index place-holder", "pattern");

            if (!objectExistsDelegate(tmp))
                return tmp; // short-circuit if no matches

            int min = 1, max = 2; // min is inclusive, max is exclusive/untested

            // Doubles max while that index is taken, keeping min as the last taken index: with (1)
            // to (5) taken, max goes 2, 4, 8 and stops at 8 with min 4.
            while (objectExistsDelegate(string.Format(pattern, max)))
            {
                min = max;
                max *= 2;
            }

            // Binary search between a taken min and a free max until the two are adjacent.
            // Continuing the example, pivot 6 is free (max 6) and pivot 5 is taken (min 5), so
            // index 6 is returned. If the taken indices have gaps, the result is a free index
            // right after a taken one, not necessarily after the highest.
            while (max != min + 1)
            {
                int pivot = (max + min) / 2;
                if (objectExistsDelegate(string.Format(pattern, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            return string.Format(pattern, max);
        }

        /// <summary>
        /// Check if a directory has no files and no subdirectories.
        /// </summary>
        /// <param name="path">Full directory path.</param>
        /// <returns>True if directory is empty; otherwise false.</returns>
        public static bool IsDirectoryEmpty(string path)
        {
            // A missing path throws DirectoryNotFoundException instead of returning a value. Any
            // stops at the first entry, so a large folder is not fully listed.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Returns all subfolders within a parent folder that match a given regex.
        /// </summary>
        /// <param name="folderPath">Parent folder path.</param>
        /// <param name="regexPattern">Regex pattern to match against folder names.</param>
        /// <returns>List of DirectoryInfo objects that match the pattern.</returns>
        public static List<DirectoryInfo> GetSubFoldersWithPattern(string folderPath, string regexPattern)
        {
            List<DirectoryInfo> matchedFolders = new List<DirectoryInfo>();

            if (!Directory.Exists(folderPath))
                return matchedFolders;

            // Only direct children are searched, and the regex is matched case-sensitively against
            // each folder's name, not its full path. A missing folder gives an empty list; an
            // unreadable folder or an invalid regex is logged and also gives an empty list.
            try
            {
                var dirs = Directory.GetDirectories(folderPath);
                var regex = new Regex(regexPattern);

                return dirs.Select(d => new DirectoryInfo(d))
                           .Where(dInfo => regex.IsMatch(dInfo.Name))
                           .ToList();
            }
            catch (Exception e)
            {
                e.LogExceptionError("GetSubFoldersWithPattern");
                return matchedFolders;
            }
        }
    }
}
