using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Talvezo.DotNet.Utils.Logging;
using IOException = System.IO.IOException;

namespace Talvezo.SyncToAll.Drivers
{
    // State of one installed driver, as reported by DriverLoader.Status.
    public sealed class DriverStatus
    {
        public string Type;

        public string Version;

        public bool Loaded;

        /// <summary>
        /// This is also false for folders with an invalid or duplicate driver.json, which are never
        /// checked.
        /// </summary>
        public bool SignatureValid;

        public string Error;
    }

    // Finds the drivers installed in their folders, checks their signatures and loads them when first used.
    public sealed class DriverLoader : IDriverSource, IDisposable
    {
        /// <summary>
        /// Dependencies are checked with the same verifier as the entry DLL.
        /// </summary>
        public DriverLoader(string driversRoot, ISignatureVerifier verifier, bool requireSigned)
            : this(driversRoot, verifier, requireSigned, verifier)
        {
        }

        public DriverLoader(string driversRoot, ISignatureVerifier verifier, bool requireSigned, ISignatureVerifier dependencyVerifier)
            : this(driversRoot, verifier, requireSigned, dependencyVerifier, null)
        {
        }

        // appSettings are the service's configuration, copied into every isolated driver's own AppDomain.
        public DriverLoader(string driversRoot, ISignatureVerifier verifier, bool requireSigned, ISignatureVerifier dependencyVerifier, NameValueCollection appSettings)
        {
            // A copy, so later changes to the caller's collection never reach the drivers.
            _appSettings = appSettings == null ? new NameValueCollection() : new NameValueCollection(appSettings);
            if (driversRoot == null) throw new ArgumentNullException("driversRoot");
            _verifier = verifier ?? throw new ArgumentNullException("verifier");
            _dependencyVerifier = dependencyVerifier ?? throw new ArgumentNullException("dependencyVerifier");
            _requireSigned = requireSigned;

            // Folders are read only once, here. A driver folder added later is not seen by this
            // loader.
            ReadManifests(driversRoot);
            InstalledTypes = _byType.Keys.OrderBy(t => t, StringComparer.Ordinal).ToList().AsReadOnly();
        }

        // Driver types installed in the folder, in case-sensitive order, whether or not each one could be loaded.
        public System.Collections.Generic.IReadOnlyList<string> InstalledTypes
        {
            get;
        }

        // Drivers installed in the folder and whether each one could be used, in folder order.
        public System.Collections.Generic.IReadOnlyList<DriverStatus> Status
        {
            get
            {
                lock (_sync)
                {
                    // Reading Status runs the signature check of every driver not yet checked. The
                    // result is kept until a load or Reset clears it.
                    return _all.Select(e =>
                        {
                            // A null Manifest marks an invalid or duplicate folder, which has
                            // nothing to check.
                            if (e.Manifest != null) EnsureSignatureChecked(e);
                            return new DriverStatus
                            {
                                Type = e.Label,
                                Version = e.Version,
                                Loaded = e.Driver != null,
                                SignatureValid = e.SignatureValid == true,
                                Error = e.Error ?? (e.SignatureValid == false ? "signature check failed: " + e.SignatureError : null)
                            };
                        }).ToList().AsReadOnly();
                }
            }
        }

        public IDataSourceDriver Get(string type, out string error)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                error = "No driver type given";
                return null;
            }

            lock (_sync)
            {
                if (_disposed)
                {
                    error = "SyncToAll drivers are shut down";
                    return null;
                }

                Entry entry;
                // Type lookup is case-sensitive.
                if (!_byType.TryGetValue(type, out entry))
                {
                    error = "Driver '" + type + "' is not installed";
                    return null;
                }

                // A load is attempted only once per entry. A failure is cached and returned on
                // every call until Unload or Dispose resets the entry.
                if (!entry.Attempted)
                {
                    entry.Attempted = true;
                    string reason;
                    entry.Driver = Load(entry, out reason);
                    if (entry.Driver == null)
                    {
                        entry.Error = "Driver '" + type + "' is disabled: " + reason;
                        LogHelper.Error(entry.Error);
                    }
                    else
                    {
                        var isolated = entry.Domain != null ? " in its own AppDomain" : "";
                        LogHelper.Info("Driver '" + type + "' " + entry.Version + " loaded from Drivers\\" + entry.FolderName + isolated);
                    }
                }

                // The error is null when the driver loaded.
                error = entry.Error;
                return entry.Driver;
            }
        }

        // Discards an installed driver and its AppDomain, so that it is loaded again when it is used next;
        // a no-op when the type is not installed.
        public void Unload(string type)
        {
            lock (_sync)
            {
                Entry entry;
                if (type != null && _byType.TryGetValue(type, out entry))
                {
                    Reset(entry);
                }
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                // Dispose may be called more than once. After it, Get always refuses.
                if (_disposed) return;
                _disposed = true;
                foreach (var entry in _all)
                {
                    Reset(entry);
                }
            }
        }

        // How long a call still running in an isolated driver is waited for before its AppDomain is unloaded anyway.
        internal static TimeSpan UnloadGrace = TimeSpan.FromSeconds(30);

        // Forgets everything the driver type provided, so that it is loaded and checked again on its next use.
        private static void Reset(Entry entry)
        {
            // An isolated driver may be running a call on another thread; it is given UnloadGrace to finish
            // before its AppDomain is unloaded.
            var isolated = entry.Driver as IsolatedOutboxDriver;
            // WaitIdle returning false means a call is still running after the grace period. The
            // AppDomain is unloaded regardless.
            if (isolated != null && !isolated.WaitIdle(UnloadGrace))
                LogHelper.Warn("Driver '" + entry.Label + "' still has a call running; unloading its AppDomain anyway");

            // The entry is cleared before unloading, so it can be loaded again even when the
            // unload fails. A null SignatureValid forces a fresh check.
            var domain = entry.Domain;
            entry.Domain = null;
            entry.Driver = null;
            entry.Error = null;
            entry.Attempted = false;
            entry.SignatureValid = null;
            if (domain == null) return;
            try
            {
                AppDomain.Unload(domain);
                LogHelper.Info("Driver '" + entry.Label + "' AppDomain unloaded");
            }
            catch (Exception e) when (e is CannotUnloadAppDomainException || e is AppDomainUnloadedException)
            {
                // A thread that cannot be aborted keeps the AppDomain alive; that is reported, not retried.
                LogHelper.Warn(string.Format("Driver '{0}' AppDomain did not unload: {1}", entry.Label, e));
            }
        }

        // Completes the entry with the driver's own declaration, which Get loads further down; a folder declaring a
        // type that another folder already provides is ignored, keeping a single copy of every driver.
        private void ReadManifests(string driversRoot)
        {
            // A missing drivers folder means no drivers, not an error.
            if (!Directory.Exists(driversRoot)) return;

            string[] folders;
            try
            {
                folders = Directory.GetDirectories(driversRoot);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                LogHelper.Error(string.Format("Cannot list driver folders: {0}", e));
                return;
            }

            // Sorted case-insensitively, so the first folder name wins a duplicate type. For
            // example, folders "b" and "A" both declaring type X give X to "A".
            foreach (var folder in folders.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                var manifestPath = Path.Combine(folder, "driver.json");
                // A folder without driver.json is skipped entirely and does not appear in Status.
                if (!File.Exists(manifestPath)) continue;

                var entry = new Entry { Folder = Path.GetFullPath(folder), FolderName = Path.GetFileName(folder) };
                // The folder name is the label until the manifest names the type.
                entry.Label = entry.FolderName;
                _all.Add(entry);                  // its failure is reported by Status, not forgotten

                try
                {
                    entry.Manifest = DriverManifest.Parse(File.ReadAllText(manifestPath));
                }
                catch (Exception e) when (e is InvalidDataException || e is IOException || e is UnauthorizedAccessException)
                {
                    entry.Error = "Drivers\\" + entry.FolderName + "\\driver.json is invalid: " + e.Message;
                    // A malformed manifest is logged by message only. I/O and access failures are
                    // logged with their exception.
                    LogHelper.Warn(e is InvalidDataException
                        ? entry.Error
                        : string.Format("{0}{1}{2}", entry.Error, Environment.NewLine, e));
                    continue;
                }

                entry.Label = entry.Manifest.Type;
                // The version is null when the entry DLL is missing or unreadable.
                entry.Version = ReadFileVersion(Path.Combine(entry.Folder, entry.Manifest.Assembly));

                Entry existing;
                if (_byType.TryGetValue(entry.Manifest.Type, out existing))
                {
                    entry.Error = "duplicate driver type '" + entry.Manifest.Type + "', already provided by Drivers\\" + existing.FolderName;
                    LogHelper.Warn("Drivers\\" + entry.FolderName + " ignored: " + entry.Error);
                    entry.Manifest = null;        // only its status is kept
                    continue;
                }

                _byType.Add(entry.Manifest.Type, entry);
            }
        }

        // The driver's own AppDomain when asked for, otherwise the default one.
        private IDataSourceDriver Load(Entry entry, out string reason)
        {
            var manifest = entry.Manifest;
            // Only contract 1 is accepted.
            if (manifest.ContractMajor != 1)
            {
                reason = string.Format("built for driver contract {0}, this SyncToAll supports contract {1}",
                    manifest.ContractMajor, 1);
                return null;
            }

            var entryPath = Path.Combine(entry.Folder, manifest.Assembly);
            if (!File.Exists(entryPath))
            {
                reason = manifest.Assembly + " is missing";
                return null;
            }

            // Checked again on every load, because a signed DLL may have been replaced since the previous check.
            if (_requireSigned)
            {
                // Clearing the cached result makes EnsureSignatureChecked check the files again.
                entry.SignatureValid = null;
                EnsureSignatureChecked(entry);
                if (entry.SignatureValid != true)
                {
                    reason = "signature check failed: " + entry.SignatureError;
                    return null;
                }
            }

            // Isolated drivers have their dependency DLLs checked in their own AppDomain through
            // CrossDomainCheck.
            if (manifest.Isolation == DriverIsolation.AppDomain)
            {
                return LoadIsolated(entry, entryPath, out reason);
            }

            try
            {
                // When unsigned drivers are allowed, the check is null and dependencies are loaded
                // without any check.
                Func<string, string> check = _requireSigned ? new Func<string, string>(UntrustedDependencyReason) : null;

                // The entry DLL and its dependencies are loaded from the driver's own folder.
                var assembly = DriverFolderResolver.LoadEntry(entryPath, check);
                // With throwOnError false, a missing class gives null instead of an exception.
                var type = assembly.GetType(manifest.Class, false);
                if (type == null)
                {
                    reason = "class " + manifest.Class + " not found in " + manifest.Assembly;
                    return null;
                }
                if (!typeof(IDataSourceDriver).IsAssignableFrom(type))
                {
                    reason = "class " + manifest.Class + " does not implement IDataSourceDriver";
                    return null;
                }

                // Needs a public parameterless constructor. A constructor exception arrives as a
                // TargetInvocationException, which is unwrapped below.
                var driver = (IDataSourceDriver)Activator.CreateInstance(type);
                if (!string.Equals(driver.Type, manifest.Type, StringComparison.Ordinal))
                {
                    reason = "class " + manifest.Class + " reports type '" + driver.Type + "' but driver.json says '" + manifest.Type + "'";
                    return null;
                }
                // && binds tighter than ||, so each target is tested against its own interface.
                if (driver.Target == DriverTarget.Filebox && !(driver is IFileboxDriver) ||
                    driver.Target == DriverTarget.Outbox && !(driver is IOutboxDriver))
                {
                    reason = string.Format("class {0} has target {1} but does not implement its driver interface",
                        manifest.Class, driver.Target);
                    return null;
                }

                reason = null;
                return driver;
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                LogHelper.Error(string.Format("Driver '{0}' failed to load from Drivers\\{1}: {2}", manifest.Type, entry.FolderName, inner));
                reason = "failed to load " + manifest.Assembly + ": " + inner.GetType().Name + ": " + inner.Message;
                return null;
            }
        }

        // Loads the driver into a new AppDomain rooted at its folder, with its own config file when it has one.
        private IDataSourceDriver LoadIsolated(Entry entry, string entryPath, out string reason)
        {
            var manifest = entry.Manifest;
            var setup = new AppDomainSetup
            {
                ApplicationBase = entry.Folder.TrimEnd('\\', '/') + Path.DirectorySeparatorChar,
                ApplicationName = "Driver." + manifest.Type,
                // Drivers are never downloaded.
                DisallowCodeDownload = true
            };
            // The config file sits next to the entry DLL, e.g. Foo.dll.config.
            var config = entryPath + ".config";
            if (File.Exists(config)) setup.ConfigurationFile = config;

            AppDomain domain = null;
            CrossDomainCheck check = null;
            try
            {
                // Checks every DLL the isolated driver loads: its entry DLL with the driver verifier,
                // all others with the dependency verifier.
                if (_requireSigned)
                {
                    var entryFile = Path.GetFullPath(entryPath);
                    // The entry DLL is recognised by its full path, compared case-insensitively.
                    check = new CrossDomainCheck(file => string.Equals(Path.GetFullPath(file), entryFile, StringComparison.OrdinalIgnoreCase)
                        ? UntrustedReason(_verifier, file) : UntrustedReason(_dependencyVerifier, file));
                }

                domain = AppDomain.CreateDomain(
                    "Driver." + manifest.Type,
                    AppDomain.CurrentDomain.Evidence,
                    setup);
                // The service's settings, for the driver in its own domain.
                domain.SetData("Talvezo.SyncToAll.Drivers.AppSettings", new NameValueCollection(_appSettings));

                // The host is created from the contracts assembly this SyncToAll ships.
                var contracts = typeof(IsolatedDriverHost).Assembly;
                var host = (IsolatedDriverHost)domain.CreateInstanceAndUnwrap(contracts.FullName, typeof(IsolatedDriverHost).FullName);
                // The full names are compared, so a different version of the contracts assembly is
                // refused as well.
                if (host.ContractsAssembly != contracts.FullName)
                {
                    // The driver's domain bound another copy of the contracts assembly, which cannot work with this SyncToAll.
                    reason = "its contracts assembly is " + host.ContractsAssembly + ", this SyncToAll ships " + contracts.FullName;
                }
                else
                {
                    // Returns null on success, otherwise the reason the driver was refused.
                    reason = host.Load(manifest.Assembly, manifest.Class, manifest.Type, check);
                }

                if (reason == null)
                {
                    // The domain is recorded only on success. Every other path unloads it below.
                    entry.Domain = domain;
                    return new IsolatedOutboxDriver(host, manifest.Type, domain);
                }
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                LogHelper.Error(string.Format("Driver '{0}' failed to load in its own AppDomain from Drivers\\{1}: {2}",
                    manifest.Type, entry.FolderName, inner));
                reason = "failed to load " + manifest.Assembly + " in its own AppDomain: " + inner.GetType().Name + ": " + inner.Message;
            }
            finally
            {
                // Disconnected whatever happened, once loading is over.
                check?.Disconnect();
            }

            // Reached after any failure once the domain exists, including a contracts mismatch and
            // exceptions.
            if (domain != null)
            {
                try
                {
                    AppDomain.Unload(domain);
                }
                catch (Exception e) when (e is CannotUnloadAppDomainException || e is AppDomainUnloadedException)
                {
                    LogHelper.Warn(string.Format("Driver '{0}' AppDomain did not unload after a failed load: {1}", manifest.Type, e));
                }
            }
            return null;
        }

        // Checks a dependency DLL with the dependency verifier.
        private string UntrustedDependencyReason(string file)
        {
            return UntrustedReason(_dependencyVerifier, file);
        }

        private static string UntrustedReason(ISignatureVerifier verifier, string file)
        {
            try
            {
                string reason;
                // A null reason from the verifier becomes "untrusted", so a failure always carries
                // text.
                return verifier.IsTrusted(file, out reason) ? null : (reason ?? "untrusted");
            }
            catch (Exception e)
            {
                LogHelper.Error(string.Format("Signature check of {0} threw: {1}", file, e));
                // A verifier that throws counts as untrusted.
                return e.Message;
            }
        }

        // Checks every DLL in the driver's folder, nested folders included, unless a result is already known.
        private void EnsureSignatureChecked(Entry entry)
        {
            // Null means unknown. Both true and false are cached until cleared.
            if (entry.SignatureValid != null) return;

            string[] files;
            try
            {
                // Only .dll files are checked, including those in nested folders.
                files = Directory.GetFiles(entry.Folder, "*.dll", SearchOption.AllDirectories);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                LogHelper.Error(string.Format("Cannot list files of Drivers\\{0}: {1}", entry.FolderName, e));
                entry.SignatureValid = false;
                entry.SignatureError = "cannot list driver files: " + e.Message;
                return;
            }

            var entryPath = Path.Combine(entry.Folder, entry.Manifest.Assembly);
            // Sorted so that the first failure reported is the same on every run.
            foreach (var file in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                var reason = UntrustedReason(
                    string.Equals(Path.GetFullPath(file), Path.GetFullPath(entryPath), StringComparison.OrdinalIgnoreCase)
                        ? _verifier : _dependencyVerifier, file);
                if (reason != null)
                {
                    entry.SignatureValid = false;
                    // The path is reported relative to the driver folder, e.g. lib\Foo.dll:
                    // reason.
                    entry.SignatureError = file.Substring(entry.Folder.Length).TrimStart('\\', '/') + ": " + reason;
                    return;
                }
            }

            entry.SignatureValid = true;
        }

        private static string ReadFileVersion(string path)
        {
            try
            {
                return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        // Everything the folder declares and how far it got, ordered for the Status report.
        private sealed class Entry
        {
            public string Folder;

            public string FolderName;

            public string Label;

            public DriverManifest Manifest;

            public string Version;

            /// <summary>
            /// Null until the signatures are checked.
            /// </summary>
            public bool? SignatureValid;

            public string SignatureError;

            public bool Attempted;

            public IDataSourceDriver Driver;

            public string Error;

            // The driver's own AppDomain, when its manifest isolates it from this process.
            public AppDomain Domain;
        }

        // Guards every entry and the disposed flag.
        private readonly object _sync = new object();
        /// <summary>
        /// Driver types are keyed case-sensitively.
        /// </summary>
        private readonly Dictionary<string, Entry> _byType = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly List<Entry> _all = new List<Entry>();              // every folder with a driver.json, installed or not
        private readonly ISignatureVerifier _verifier;
        private readonly ISignatureVerifier _dependencyVerifier;            // of every DLL other than the entry one
        private readonly bool _requireSigned;
        private readonly NameValueCollection _appSettings;
        private bool _disposed;

        // Makes per-driver DLLs of the same type not conflict with any that may be loaded by SyncToAll already.
        internal static class DriverFolderResolver
        {
            /// <summary>
            /// The handler is added once per process, under Sync, and never removed.
            /// </summary>
            private static bool _hooked;

            // Where the driver's own DLLs got loaded and what checks them, under one lock,
            // so that a search for a dependency by name never overlaps another folder's load of the same name.
            private static readonly object Sync = new object();
            /// <summary>
            /// Keyed by full folder path without a trailing separator, compared case-insensitively.
            /// </summary>
            private static readonly Dictionary<string, FolderState> Folders = new Dictionary<string, FolderState>(StringComparer.OrdinalIgnoreCase);

            private sealed class FolderState
            {
                /// <summary>
                /// Keyed by file name without extension, which is the simple name that Resolve
                /// looks up.
                /// </summary>
                public readonly Dictionary<string, Assembly> Loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
                /// <summary>
                /// Checks from every loader that used this folder accumulate, and a dependency must
                /// pass all of them.
                /// </summary>
                public readonly List<Func<string, string>> Checks = new List<Func<string, string>>();
            }

            public static Assembly LoadEntry(string path, Func<string, string> untrustedReason)
            {
                var file = Path.GetFullPath(path);
                lock (Sync)
                {
                    if (!_hooked) { AppDomain.CurrentDomain.AssemblyResolve += Resolve; _hooked = true; }

                    var folder = Normalize(Path.GetDirectoryName(file));
                    FolderState state;
                    if (!Folders.TryGetValue(folder, out state)) Folders[folder] = state = new FolderState();
                    // Delegates to the same method of the same loader compare equal, so repeated
                    // loads do not add the same check twice.
                    if (untrustedReason != null && !state.Checks.Contains(untrustedReason)) state.Checks.Add(untrustedReason);
                    // The entry DLL is not checked here. Load has already checked it when signing
                    // is required.
                    return LoadFromFolder(state, file);
                }
            }

            internal static Assembly Resolve(object sender, ResolveEventArgs args)
            {
                string name;
                // A name that cannot be parsed is left to the runtime's normal failure.
                try { name = new AssemblyName(args.Name).Name; }
                catch (Exception e) when (e is ArgumentException || e is FileLoadException)
                {
                    return null;
                }

                lock (Sync)
                {
                    var requester = args.RequestingAssembly;
                    // Only requests from a DLL loaded from a file in a registered driver folder
                    // are handled.
                    if (requester == null || requester.IsDynamic || string.IsNullOrEmpty(requester.Location)) return null;

                    var folder = Path.GetDirectoryName(requester.Location);
                    FolderState state;
                    if (!Folders.TryGetValue(Normalize(folder), out state)) return null;

                    // Only the requester's own folder is searched, by simple name. The requested
                    // version is ignored.
                    var path = Path.Combine(folder, name + ".dll");
                    if (!File.Exists(path)) return null;
                    // Checks run only before the first load of a name. After that, the cached
                    // assembly is returned.
                    if (!state.Loaded.ContainsKey(name))
                    {
                        // A DLL from the driver's folder passes every check of that folder before it is first loaded.
                        foreach (var check in state.Checks)
                        {
                            var reason = check(path);
                            if (reason != null)
                            {
                                LogHelper.Error("Refused to load driver dependency " + path + ": " + reason);
                                return null;
                            }
                        }
                    }
                    return LoadFromFolder(state, path);
                }
            }

            // Every driver's own resolution goes through Assembly.LoadFile, never the default AppDomain's own
            // name-based probing, which would also try SyncToAll's own directory and Windows system directories,
            // not only each driver's own folder.
            private static Assembly LoadFromFolder(FolderState state, string path)
            {
                var name = Path.GetFileNameWithoutExtension(path);
                Assembly assembly;
                if (!state.Loaded.TryGetValue(name, out assembly)) state.Loaded[name] = assembly = Assembly.LoadFile(path);
                return assembly;
            }

            private static string Normalize(string folder)
            {
                // Gives the same dictionary key whether or not the path ends in a separator.
                return Path.GetFullPath(folder).TrimEnd('\\', '/');
            }
        }
    }
}
