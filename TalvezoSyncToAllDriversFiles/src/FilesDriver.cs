using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvezo.SyncToAll.Drivers.Outbox;

namespace Talvezo.SyncToAll.Drivers.Files
{
    /// <summary>
    /// The FilesOnPrem outbox driver. The data query (rendered by the server) is a spec,
    /// <c>{"script": id, "params": {Name: value}, "from": "YYYYMMDD", "to": "YYYYMMDD"}</c>, naming a script of the
    /// administrator's profile.json in the driver folder. The script runs in its working folder within its time limit;
    /// the files it wrote there, each within max_file_bytes, go to the outbox.
    /// </summary>
    public sealed class FilesDriver : IOutboxDriver, IOutboxSinkFactory
    {
        public string Type
        {
            get { return "FilesOnPrem"; }
        }

        public DriverTarget Target
        {
            get { return DriverTarget.Outbox; }
        }

        public IOutboxSink CreateSink(DriverRunContext context, Action<string> uploadManifestCsv)
        {
            return new OutboxSink(context, uploadManifestCsv);
        }

        public TestConnectionResult TestConnection(DriverRunContext context, CancellationToken ct)
        {
            try
            {
                Profile();
                return new TestConnectionResult { Success = true };
            }
            catch (FilesProfileException ex)
            {
                return new TestConnectionResult { Success = false, Error = ex.Message };
            }
        }

        public void Run(DriverRunContext context, IOutboxSink sink, CancellationToken ct)
        {
            IOutboxFileSink files = sink as IOutboxFileSink;
            if (files == null) throw new NotSupportedException("the files driver needs an outbox sink that takes files");

            // Everything is checked before the run begins, so a refused spec writes nothing.
            FilesProfile profile = Profile();
            JObject spec = Spec(context.RenderedQuery);
            string id = spec["script"] != null && spec["script"].Type == JTokenType.String ? (string)spec["script"] : null;
            FilesScript script;
            if (id == null || !profile.Scripts.TryGetValue(id, out script))
            {
                throw new FilesSpecException("files driver: the spec's script must name one of profile.json's scripts");
            }

            IReadOnlyList<string> args = script.Arguments(Values(id, spec["params"]));
            OutboxRequest request = new OutboxRequest
            {
                Run = Guid.NewGuid().ToString("N"),
                DataQueryId = context.DataQueryId,
                From = (string)(spec["from"] as JValue),
                To = (string)(spec["to"] as JValue),
                Object = id,
                Body = spec,
            };
            OutboxMac.CheckDates(request.From, request.To);

            sink.Begin(request);
            List<FileInfo> written;
            try
            {
                written = RunScript(script, args, profile.MaxFileBytes);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                sink.Fail(ex.Message);
                return;
            }

            foreach (FileInfo file in written)
            {
                using (FileStream content = file.OpenRead()) files.WriteFile(content);
            }

            sink.Complete(written.Count, 0);
        }

        /// <summary>The checked profile.json of the driver folder; refuses a profile that is not turned on.</summary>
        private static FilesProfile Profile()
        {
            FilesProfile profile = FilesProfile.Load(Path.GetDirectoryName(typeof(FilesDriver).Assembly.Location));
            if (!profile.Enabled)
            {
                throw new FilesProfileException("files driver: turned off in profile.json (enabled is not true)");
            }

            return profile;
        }

        private static JObject Spec(string text)
        {
            JObject spec;
            try
            {
                spec = JsonConvert.DeserializeObject<JToken>(text ?? "", new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject;
            }
            catch (JsonException)
            {
                spec = null;
            }

            if (spec == null)
            {
                throw new FilesSpecException("files driver: the data query must be a JSON object {\"script\", \"params\", \"from\", \"to\"}");
            }

            return spec;
        }

        private static Dictionary<string, string> Values(string script, JToken token)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            if (token == null || token.Type == JTokenType.Null)
            {
                return values;
            }

            JObject given = token as JObject;
            if (given == null || given.Properties().Any(p => p.Value.Type != JTokenType.String))
            {
                throw new FilesSpecException("script " + script + ": params must be an object of strings");
            }

            foreach (JProperty value in given.Properties())
            {
                values[value.Name] = (string)value.Value;
            }

            return values;
        }

        /// <summary>
        /// Runs the script (no shell) and returns the files it wrote in its working folder; a script that cannot start,
        /// overruns its time limit (it is stopped), exits with another code than 0, or writes a file over
        /// <paramref name="maxFileBytes"/> fails the run.
        /// </summary>
        private static List<FileInfo> RunScript(FilesScript script, IReadOnlyList<string> args, long maxFileBytes)
        {
            // File times can trail the clock a little, and FAT keeps them to 2 s.
            DateTime started = DateTime.UtcNow.AddSeconds(-2);
            var start = new ProcessStartInfo(script.Exe, string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = script.WorkingFolder ?? "",
            };
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (Win32Exception ex)
            {
                throw new IOException("script " + script.Id + " could not start: " + ex.Message);
            }

            using (process)
            {
                if (!process.WaitForExit((int)script.Timeout.TotalMilliseconds))
                {
                    try { process.Kill(); } catch (InvalidOperationException) { }
                    throw new IOException(string.Format(CultureInfo.InvariantCulture,
                        "script {0} did not end within {1} s and was stopped", script.Id, script.Timeout.TotalSeconds));
                }

                if (process.ExitCode != 0)
                {
                    throw new IOException(string.Format(CultureInfo.InvariantCulture, "script {0} exited with code {1}", script.Id, process.ExitCode));
                }
            }

            if (script.WorkingFolder == null)
            {
                return new List<FileInfo>();
            }

            List<FileInfo> written = new DirectoryInfo(script.WorkingFolder).GetFiles()
                .Where(f => f.LastWriteTimeUtc >= started).OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
            FileInfo large = written.FirstOrDefault(f => f.Length > maxFileBytes);
            if (large != null)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture,
                    "script {0} wrote {1}, larger than max_file_bytes ({2})", script.Id, large.Name, maxFileBytes));
            }

            return written;
        }

        // One argument of a Windows command line: quoted when it holds a space or is empty. Arguments hold no quote
        // (the profile and the value checks refuse them), so only the backslashes before the closing quote double.
        private static string Quote(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t' }) < 0)
            {
                return argument;
            }

            int slashes = argument.Length - argument.TrimEnd('\\').Length;
            return "\"" + argument + new string('\\', slashes) + "\"";
        }
    }
}
