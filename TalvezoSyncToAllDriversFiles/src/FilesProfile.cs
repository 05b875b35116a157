/*
 * Reads the administrator's profile.json, checks it, and turns it into a FilesProfile that cannot
 * be changed afterwards; it also builds the argument list for each run of a script. Load reads the
 * file and passes the text to Parse. Parse rejects unknown settings, checks every folder alias and
 * path, and builds each FilesScript through Script. Script builds the FilesParameter rules and an
 * ordered list of FilesArgument literals and slots. Folders are read before scripts because a
 * script's working_folder must name an alias that has already been read. At run time
 * FilesScript.Arguments checks the caller's values with FilesParameter.Check and puts them into
 * the slots.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvezo.SyncToAll.Drivers.Files
{
    /// <summary>
    /// The administrator's file, <c>profile.json</c>, in the driver folder: the one
    /// switch to turn the driver on, the local folders, and the named scripts with their
    /// parameters.
    /// </summary>
    public sealed class FilesProfile
    {
        /// <summary>The administrator's file, in the driver folder.</summary>
        public const string FileName = "profile.json";

        /// <summary>
        /// Used when max_file_bytes is missing or null; MaxMaxFileBytes is the inclusive upper
        /// bound that Long enforces for that setting.
        /// </summary>
        internal const long DefaultMaxFileBytes = 1024L * 1024 * 1024;                  // 1 GB a file
        internal const long MaxMaxFileBytes = 50L * 1024 * 1024 * 1024;                 // 50 GB the largest an administrator may write
        internal const int DefaultTimeoutSeconds = 600;                                 // 10 minutes
        internal const int MaxTimeoutSeconds = 24 * 60 * 60;                            // a day

        /// <summary>
        /// Used for both folder aliases and script ids. \A and \z anchor the whole string, so a
        /// trailing newline fails, where $ would have let it through.
        /// </summary>
        private static readonly Regex Id = new Regex(@"\A[a-z0-9_]{1,40}\z", RegexOptions.CultureInvariant);
        private static readonly Regex ParamName = new Regex(@"\A[A-Za-z][A-Za-z0-9_]{0,39}\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches an args entry that is exactly "{Name}". Group 1 uses the same name rule as
        /// ParamName, so any captured name is a well-formed parameter name.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"\A\{([A-Za-z][A-Za-z0-9_]{0,39})\}\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// The only top-level settings allowed. OnlyKeys compares names case-sensitively, so
        /// "Enabled" or a misspelt key makes the profile fail rather than being ignored.
        /// </summary>
        private static readonly string[] Keys = { "enabled", "max_file_bytes", "folders", "scripts" };
        private static readonly string[] ScriptKeys = { "exe", "args", "params", "timeout_seconds", "working_folder" };

        private FilesProfile(bool enabled, long maxFileBytes, IReadOnlyDictionary<string, string> folders, IReadOnlyDictionary<string, FilesScript> scripts)
        {
            this.Enabled = enabled;
            this.MaxFileBytes = maxFileBytes;
            this.Folders = folders;
            this.Scripts = scripts;
        }

        /// <summary>The feature switch.</summary>
        public bool Enabled { get; }

        /// <summary>The size a file may not exceed.</summary>
        public long MaxFileBytes { get; }

        /// <summary>Folder aliases to local paths.</summary>
        public IReadOnlyDictionary<string, string> Folders { get; }

        /// <summary>Scripts by their id.</summary>
        public IReadOnlyDictionary<string, FilesScript> Scripts { get; }

        /// <summary>Reads and checks the profile in the driver folder. Throws <see cref="FilesProfileException"/>.</summary>
        public static FilesProfile Load(string folder)
        {
            // The file name is fixed, and the folder is the caller's. A missing file gets its own
            // message; any other problem is reported by Parse.
            string path = Path.Combine(folder, FileName);
            if (!File.Exists(path))
            {
                throw new FilesProfileException("files driver: no profile.json in the driver folder; the host's administrator writes it (see profile.sample.json)");
            }

            return Parse(File.ReadAllText(path));
        }

        /// <summary>Checks the profile's text. Throws <see cref="FilesProfileException"/>, nothing else.</summary>
        public static FilesProfile Parse(string json)
        {
            JObject root;
            try
            {
                // DateParseHandling.None keeps date-like strings as String tokens, so the later
                // String type checks on paths and formats still hold. A root that is valid JSON
                // but not an object, such as an array, becomes null through the as cast.
                root = JsonConvert.DeserializeObject<JToken>(json ?? "", new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject;
            }
            catch (JsonException)
            {
                // Malformed JSON and a JSON value that is not an object end in the same error
                // below.
                root = null;
            }

            if (root == null)
            {
                throw new FilesProfileException("files driver: profile.json is not a JSON object");
            }

            OnlyKeys(root, Keys, FileName);

            // When enabled is missing the driver is off. When it is present it must be a JSON
            // boolean, so the string "true" is rejected.
            JToken enabledToken = root["enabled"];
            if (enabledToken != null && enabledToken.Type != JTokenType.Boolean)
            {
                throw new FilesProfileException("files driver: enabled must be true or false");
            }

            bool enabled = enabledToken != null && (bool)enabledToken;
            // Defaults to 1 GB when missing. For example, 0 or 60 GB is rejected, and 2147483648
            // is kept as it is.
            long maxBytes = Long(root["max_file_bytes"], "max_file_bytes", DefaultMaxFileBytes, 1, MaxMaxFileBytes);

            var folders = new Dictionary<string, string>(StringComparer.Ordinal);
            // Members returns nothing when folders is missing or null, so a profile with no
            // folders is valid.
            foreach ((string alias, JToken path) in Members(root["folders"], "folders"))
            {
                if (!Id.IsMatch(alias))
                {
                    throw new FilesProfileException("files driver: folder alias '" + alias + "' must be 1-40 of a-z 0-9 _");
                }

                // The stored value is the normalised path from LocalPath, not the raw text;
                // working_folder later resolves to it.
                folders[alias] = LocalPath(path, "folders." + alias);
            }

            var scripts = new Dictionary<string, FilesScript>(StringComparer.Ordinal);
            // Scripts come after folders because Script needs the finished folder map to resolve
            // working_folder.
            foreach ((string id, JToken body) in Members(root["scripts"], "scripts"))
            {
                if (!Id.IsMatch(id))
                {
                    throw new FilesProfileException("files driver: script id '" + id + "' must be 1-40 of a-z 0-9 _");
                }

                scripts[id] = Script(id, body, folders);
            }

            return new FilesProfile(enabled, maxBytes, folders, scripts);
        }

        private static FilesScript Script(string id, JToken token, IReadOnlyDictionary<string, string> folders)
        {
            // Prefix for every message about this script, for example "scripts.backup.exe" or
            // "scripts.backup.params.Day".
            string where = "scripts." + id;
            JObject body = token as JObject;
            if (body == null)
            {
                throw new FilesProfileException("files driver: " + where + " must be an object");
            }

            OnlyKeys(body, ScriptKeys, where);

            string exe = LocalPath(body["exe"], where + ".exe");
            // The comparison ignores case, so "TOOL.EXE" passes. Any other extension is refused,
            // whatever the file actually is.
            if (!exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                throw new FilesProfileException("files driver: " + where + ".exe must name an .exe (no shell: a .bat or .cmd needs cmd.exe /c in args)");
            }

            var parameters = new Dictionary<string, FilesParameter>(StringComparer.Ordinal);
            // Params are read before args so that each placeholder can be checked against the
            // declared names.
            foreach ((string name, JToken rule) in Members(body["params"], where + ".params"))
            {
                if (!ParamName.IsMatch(name))
                {
                    throw new FilesProfileException("files driver: " + where + ".params: '" + name + "' must be a letter then 0-39 of A-Z a-z 0-9 _");
                }

                parameters[name] = FilesParameter.Parse(rule, where + ".params." + name);
            }

            // args is required. A missing entry or a non-array fails here, while an empty list is
            // allowed.
            JArray titles = body["args"] as JArray;
            if (titles == null)
            {
                throw new FilesProfileException("files driver: " + where + ".args must be a list of strings");
            }

            var argument = new List<FilesArgument>();
            var used = new HashSet<string>(StringComparer.Ordinal);
            foreach (JToken slot in titles)
            {
                if (slot.Type != JTokenType.String)
                {
                    throw new FilesProfileException("files driver: " + where + ".args must be a list of strings");
                }

                string title = (string)slot;
                // A placeholder must be the entire argument; text around it makes the entry a
                // literal, which the brace check below then refuses.
                Match held = Placeholder.Match(title);
                if (held.Success)
                {
                    string name = held.Groups[1].Value;
                    if (!parameters.ContainsKey(name))
                    {
                        throw new FilesProfileException("files driver: " + where + ".args uses {" + name + "}, which " + where + ".params does not declare");
                    }

                    // used is a set, so one parameter may fill several slots and still counts
                    // once.
                    used.Add(name);
                    argument.Add(FilesArgument.Slot(name));
                }
                else
                {
                    // Any brace outside a whole placeholder is refused, so "pre{Name}" or "{{x}}"
                    // cannot be read as a partial substitution.
                    if (title.IndexOf('{') >= 0 || title.IndexOf('}') >= 0)
                    {
                        throw new FilesProfileException("files driver: " + where + ".args: a parameter must be a whole argument, \"{Name}\"");
                    }

                    if (title.Any(char.IsControl) || title.IndexOf('"') >= 0)
                    {
                        throw new FilesProfileException("files driver: " + where + ".args: an argument may not hold a quote or a control character");
                    }

                    argument.Add(FilesArgument.Literal(title));
                }
            }

            // Every declared parameter must appear in args. For example, params From and To with
            // args ["{From}"] fails, naming To.
            List<string> unused = parameters.Keys.Where(k => !used.Contains(k)).ToList();
            if (unused.Count > 0)
            {
                throw new FilesProfileException("files driver: " + where + ".params declares " + string.Join(", ", unused) + ", which " + where + ".args never uses");
            }

            // The cast to int cannot lose data because the range is 1 to 86400. A missing value
            // gives 600 seconds.
            int timeoutSeconds = (int)Long(body["timeout_seconds"], where + ".timeout_seconds", DefaultTimeoutSeconds, 1, MaxTimeoutSeconds);

            string workingFolder = null;
            JToken workToken = body["working_folder"];
            if (workToken != null && workToken.Type != JTokenType.Null)
            {
                // The alias is looked up in the folders already parsed, and workingFolder receives
                // that alias's normalised path. A non-string or an unknown alias is refused.
                if (workToken.Type != JTokenType.String || !folders.TryGetValue((string)workToken, out workingFolder))
                {
                    throw new FilesProfileException("files driver: " + where + ".working_folder must be one of the folder aliases");
                }
            }

            return new FilesScript(id, exe, argument, parameters, TimeSpan.FromSeconds(timeoutSeconds), workingFolder);
        }

        /// <summary>An object's properties, or none at all when it is missing or null.</summary>
        private static IEnumerable<(string Name, JToken Body)> Members(JToken token, string where)
        {
            // Missing or null sections count as empty, which is why folders, scripts and params
            // are optional. Any other non-object is an error.
            if (token == null || token.Type == JTokenType.Null)
            {
                return Enumerable.Empty<(string, JToken)>();
            }

            JObject body = token as JObject;
            if (body == null)
            {
                throw new FilesProfileException("files driver: " + where + " must be an object");
            }

            // The pairs are copied into a list, so the caller's loop does not depend on the
            // JObject staying unchanged.
            return body.Properties().Select(p => (p.Name, p.Value)).ToList();
        }

        private static void OnlyKeys(JObject obj, string[] keys, string where)
        {
            // keys.Contains uses ordinal string equality, so a key that differs only in case
            // counts as unknown.
            List<string> extra = obj.Properties().Select(p => p.Name).Where(n => !keys.Contains(n)).ToList();
            if (extra.Count > 0)
            {
                throw new FilesProfileException("files driver: " + where + " has unknown setting(s) " + string.Join(", ", extra));
            }
        }

        private static long Long(JToken token, string where, long fallback, long min, long max)
        {
            // A missing or JSON null value gives the fallback without any range check.
            if (token == null || token.Type == JTokenType.Null)
            {
                return fallback;
            }

            // Only Integer tokens pass, so 5.0 or "5" is rejected. Both bounds are inclusive.
            if (token.Type != JTokenType.Integer || (long)token < min || (long)token > max)
            {
                throw new FilesProfileException("files driver: " + where + " must be an integer from " + min.ToString(CultureInfo.InvariantCulture) + " to " + max.ToString(CultureInfo.InvariantCulture));
            }

            return (long)token;
        }

        /// <summary>An absolute path on a local drive, normalised to backslashes.</summary>
        internal static string LocalPath(JToken token, string where)
        {
            // Non-string tokens become null. Surrounding whitespace is trimmed before any check.
            string value = token != null && token.Type == JTokenType.String ? ((string)token).Trim() : null;
            if (string.IsNullOrEmpty(value) || value.Any(char.IsControl))
            {
                throw new FilesProfileException("files driver: " + where + " must be an absolute path on a local drive");
            }

            // The path must look like X:\ or X:/. This refuses "\\server\share", the
            // drive-relative "C:foo", and any later colon, as in "C:\a:b". IndexOf starts at index
            // 2 to skip the drive colon.
            if (value.Length < 3 || !char.IsLetter(value[0]) || value[1] != ':' || (value[2] != '\\' && value[2] != '/') || value.IndexOf(':', 2) >= 0)
            {
                throw new FilesProfileException("files driver: " + where + " must be an absolute path on a local drive (X:\\...), not a network or device path");
            }

            // Only a whole ".." segment is refused; "..." or "a..b" passes.
            if (value.Split(new[] { '\\', '/' }).Any(part => part == ".."))
            {
                throw new FilesProfileException("files driver: " + where + " must not contain '..'");
            }

            // "C:/Data/" becomes "C:\Data". "C:\" trims to "C:", whose length is 2, so the root
            // backslash is put back as "C:\".
            string normalised = value.Replace('/', '\\').TrimEnd('\\');
            return normalised.Length == 2 ? normalised + "\\" : normalised;
        }
    }

    /// <summary>One named script.</summary>
    public sealed class FilesScript
    {
        /// <summary>
        /// Internal, so scripts are built only by FilesProfile.Script, after every check there has
        /// passed.
        /// </summary>
        internal FilesScript(string id, string exe, IReadOnlyList<FilesArgument> args, IReadOnlyDictionary<string, FilesParameter> parameters,
                             TimeSpan timeout, string workingFolder)
        {
            this.Id = id;
            this.Exe = exe;
            this.Args = args;
            this.Parameters = parameters;
            this.Timeout = timeout;
            this.WorkingFolder = workingFolder;
        }

        /// <summary>The script's id.</summary>
        public string Id { get; }

        /// <summary>The full, normalised path of the executable.</summary>
        public string Exe { get; }

        /// <summary>The arguments, in order; each is a literal or a slot.</summary>
        public IReadOnlyList<FilesArgument> Args { get; }

        /// <summary>The parameters it declares, by name.</summary>
        public IReadOnlyDictionary<string, FilesParameter> Parameters { get; }

        /// <summary>How long it may run.</summary>
        public TimeSpan Timeout { get; }

        /// <summary>The full path of its working folder, or null when none is set.</summary>
        public string WorkingFolder { get; }

        /// <summary>
        /// The argument list for one run: every declared parameter given, and every value
        /// checked against its rule, or the driver refuses. Values stay apart from the
        /// executable path.
        /// </summary>
        public IReadOnlyList<string> Arguments(IReadOnlyDictionary<string, string> values)
        {
            // Missing names are checked first, then unknown names, then each value. Each message
            // lists every offending name at once.
            List<string> missing = Parameters.Keys.Where(k => !values.ContainsKey(k)).ToList();
            if (missing.Count > 0)
            {
                throw new FilesSpecException("script " + this.Id + ": missing parameter(s) " + string.Join(", ", missing));
            }

            List<string> unknown = values.Keys.Where(k => !this.Parameters.ContainsKey(k)).ToList();
            if (unknown.Count > 0)
            {
                throw new FilesSpecException("script " + this.Id + ": unknown parameter(s) " + string.Join(", ", unknown));
            }

            foreach (KeyValuePair<string, string> given in values)
            {
                // The two checks above guarantee that every key here is declared, so the indexer
                // finds a rule for each one.
                this.Parameters[given.Key].Check(this.Id, given.Key, given.Value);
            }

            // Literals stay as they are and each slot takes its value in args order. For example,
            // args ["-n", "{Count}"] with Count "5" gives ["-n", "5"]; a parameter used twice
            // appears twice.
            return this.Args.Select(a => a.Name == null ? a.Text : values[a.Name]).ToList();
        }
    }

    /// <summary>One argument: a literal, or the slot of a declared parameter.</summary>
    public sealed class FilesArgument
    {
        /// <summary>
        /// Exactly one of text and name is non-null, and FilesScript.Arguments tells the two kinds
        /// apart by Name being null.
        /// </summary>
        private FilesArgument(string text, string name)
        {
            this.Text = text;
            this.Name = name;
        }

        /// <summary>The literal argument; null for a slot.</summary>
        public string Text { get; }

        /// <summary>The parameter's name; null for a literal.</summary>
        public string Name { get; }

        internal static FilesArgument Literal(string text) { return new FilesArgument(text, null); }

        internal static FilesArgument Slot(string name) { return new FilesArgument(null, name); }
    }

    /// <summary>
    /// A rule for one parameter's value. Each value becomes a whole argument of its own,
    /// so each kind is a fixed form, checked before a process is started.
    /// </summary>
    public sealed class FilesParameter
    {
        /// <summary>
        /// A format is a sequence of yyyy, MM, dd and the separators - _ . /. "yyyy-MM" passes;
        /// "yy" or "HH" does not.
        /// </summary>
        private static readonly Regex DateFormat = new Regex(@"\A(?:yyyy|MM|dd|[-_./])+\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// An enum value must start with a letter or digit, so no listed value can begin with a
        /// character that Check refuses as a first character.
        /// </summary>
        private static readonly Regex EnumValue = new Regex(@"\A[A-Za-z0-9][A-Za-z0-9_.-]{0,99}\z", RegexOptions.CultureInvariant);
        private static readonly string[] Keys = { "type", "format", "min", "max", "values", "pattern" };
        /// <summary>
        /// Applies to every type; Check refuses longer values before any type-specific test.
        /// </summary>
        private const int MaxValueLength = 200;

        private FilesParameter(string type, string format, long min, long max, IReadOnlyList<string> values, Regex pattern)
        {
            this.Type = type;
            this.Format = format;
            this.Min = min;
            this.Max = max;
            this.Values = values;
            this.Pattern = pattern;
        }

        /// <summary>date, int, enum or regex.</summary>
        public string Type { get; }

        /// <summary>The date's fixed format, built from yyyy, MM, dd and - _ . /.</summary>
        public string Format { get; }

        /// <summary>The smallest an int value may be.</summary>
        public long Min { get; }

        /// <summary>The largest an int value may be.</summary>
        public long Max { get; }

        /// <summary>The exact values an enum accepts.</summary>
        public IReadOnlyList<string> Values { get; }

        /// <summary>
        /// The regex a regex value must match, anchored whole and bounded in time against
        /// exponential backtracking.
        /// </summary>
        public Regex Pattern { get; }

        internal static FilesParameter Parse(JToken token, string where)
        {
            JObject rule = token as JObject;
            if (rule == null)
            {
                throw new FilesProfileException("files driver: " + where + " must be an object");
            }

            // The keys are checked only against the full set, not per type, so for example "min"
            // on a date rule is accepted and not used.
            List<string> extra = rule.Properties().Select(p => p.Name).Where(n => !Keys.Contains(n)).ToList();
            if (extra.Count > 0)
            {
                throw new FilesProfileException("files driver: " + where + " has unknown setting(s) " + string.Join(", ", extra));
            }

            // A missing or non-string type becomes null and falls to the default error.
            string type = rule["type"] != null && rule["type"].Type == JTokenType.String ? (string)rule["type"] : null;

            switch (type)
            {
                case "date":
                    {
                        JToken formatToken = rule["format"];
                        string format = formatToken != null && formatToken.Type == JTokenType.String ? (string)rule["format"] : null;
                        // yyyy is required; MM and dd are optional. "MMdd" alone is refused.
                        if (format == null || !DateFormat.IsMatch(format) || !format.Contains("yyyy"))
                        {
                            throw new FilesProfileException("files driver: " + where + ".format must be built from yyyy, MM, dd and - _ . / (e.g. yyyyMM)");
                        }

                        return new FilesParameter(type, format, 0, 0, null, null);
                    }
                case "int":
                    {
                        JToken minimumToken = rule["min"];
                        JToken maximumToken = rule["max"];
                        // min and max must both be JSON integers with min <= max. For example, min
                        // 5 and max 3 is refused.
                        bool bad = minimumToken == null || minimumToken.Type != JTokenType.Integer
                            || maximumToken == null || maximumToken.Type != JTokenType.Integer
                            || (long)rule["min"] > (long)rule["max"];
                        if (bad)
                        {
                            throw new FilesProfileException("files driver: " + where + " needs integer min and max, min <= max");
                        }

                        // Check refuses any value that starts with '-', so a negative range could
                        // never be satisfied.
                        if ((long)rule["min"] < 0)
                        {
                            throw new FilesProfileException("files driver: " + where + ".min must not be negative (a value may not start with '-')");
                        }

                        return new FilesParameter(type, null, (long)rule["min"], (long)rule["max"], null, null);
                    }
                case "enum":
                    {
                        JArray values = rule["values"] as JArray;
                        if (values == null || values.Count == 0 || values.Any(v => v.Type != JTokenType.String || !EnumValue.IsMatch((string)v)))
                        {
                            throw new FilesProfileException("files driver: " + where + ".values must be a non-empty list of A-Z a-z 0-9 _ . - strings, starting with a letter or digit");
                        }

                        // The strings are copied into a list, so the rule does not depend on the
                        // JArray later.
                        return new FilesParameter(type, null, 0, 0, values.Select(v => (string)v).ToList(), null);
                    }
                case "regex":
                    {
                        JToken patternToken = rule["pattern"];
                        string pattern = patternToken != null && patternToken.Type == JTokenType.String ? (string)rule["pattern"] : null;
                        if (string.IsNullOrEmpty(pattern))
                        {
                            throw new FilesProfileException("files driver: " + where + ".pattern must be a regular expression");
                        }

                        try
                        {
                            // The non-capturing group anchors the whole pattern: "a|b" becomes
                            // \A(?:a|b)\z, so "ab" fails. The 200 ms timeout bounds each match in
                            // Check. A bad pattern throws an ArgumentException, which is caught
                            // below.
                            var compiled = new Regex(@"\A(?:" + pattern + @")\z", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(200));
                            return new FilesParameter(type, null, 0, 0, null, compiled);
                        }
                        catch (ArgumentException)
                        {
                            throw new FilesProfileException("files driver: " + where + ".pattern is not a valid regular expression");
                        }
                    }
                default:
                    throw new FilesProfileException("files driver: " + where + ".type must be date, int, enum or regex");
            }
        }

        /// <summary>One value against the rule. Throws <see cref="FilesSpecException"/>; no message names the value.</summary>
        internal void Check(string script, string name, string value)
        {
            // The message names the script, the parameter and the type, never the value.
            string what = "script " + script + ": parameter " + name + " is not a valid " + Type;
            // These checks apply to every type: the value must be non-empty, at most 200
            // characters, and free of control characters, '"' and '|'.
            if (value == null || value.Length == 0 || value.Length > MaxValueLength || value.Any(char.IsControl) || value.IndexOfAny(new[] { '"', '|' }) >= 0)
            {
                throw new FilesSpecException(what);
            }

            // This runs before the type checks, so even a regex pattern that would allow "-x"
            // cannot let such a value through.
            if ("-/@=".IndexOf(value[0]) >= 0)
            {
                throw new FilesSpecException("script " + script + ": parameter " + name + " may not start with - / @ or =");
            }

            switch (Type)
            {
                case "date":
                    // The parse must match Format exactly. With "yyyyMM", six digits naming a real
                    // year and month pass, while a month of 13 or a seven-character value fails.
                    if (!DateTime.TryParseExact(value, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _))
                    {
                        throw new FilesSpecException("script " + script + ": parameter " + name + " must be a date as " + Format);
                    }
                    return;
                case "int":
                    // The digit-only test rejects a sign or whitespace before parsing. Leading
                    // zeros are allowed: with min 1 and max 10, "07" is read as 7. Too many digits
                    // make TryParse fail.
                    if (value.All(c => c >= '0' && c <= '9') && long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out long number) && number >= Min && number <= Max)
                    {
                        return;
                    }

                    throw new FilesSpecException(string.Format("script {0}: parameter {1} must be an integer from {2} to {3}", script, name, Min, Max));
                case "enum":
                    // The comparison is ordinal and case-sensitive, so "Daily" does not match
                    // "daily".
                    if (Values.Contains(value, StringComparer.Ordinal))
                    {
                        return;
                    }

                    throw new FilesSpecException("script " + script + ": parameter " + name + " must be one of " + string.Join(", ", Values));
                // Parse creates only the four types, so this branch is the regex case.
                default:
                    bool matched;
                    try
                    {
                        matched = Pattern.IsMatch(value);
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        // A timed-out match counts as no match, so the value is refused with the
                        // generic message.
                        matched = false;
                    }

                    if (!matched)
                    {
                        throw new FilesSpecException(what);
                    }

                    return;
            }
        }
    }
}
