/*
 * Runs a single outbox driver inside its own AppDomain. Load is called once to vet every DLL in
 * the folder and create the driver class. After that, TestConnection or RunOutbox can be called,
 * and each first attaches the server's diagnostics and callbacks to its copy of the context.
 * Server callbacks arrive as the CrossDomain wrapper classes, which are MarshalByRefObjects, so
 * their calls run back in the domain that created them. BoundElsewhere and SamePublisher decide
 * whether an assembly the runtime bound by name really is the file in the driver folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;

namespace Talvezo.SyncToAll.Drivers
{
    // Lives inside a driver's AppDomain and is the only thing a server reaches
    // into it for.
    public sealed class IsolatedDriverHost : MarshalByRefObject
    {
        private IDataSourceDriver _driver;

        /// <summary>
        /// A null lease means remoting never expires this object, so it stays reachable from the
        /// server for the life of the AppDomain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Before a successful Load, Type reports null and Target reports Filebox.
        /// </summary>
        public string Type
        {
            get { return _driver == null ? null : _driver.Type; }
        }

        public DriverTarget Target
        {
            get { return _driver == null ? DriverTarget.Filebox : _driver.Target; }
        }

        // So the host can check the contracts version without loading the driver
        // itself.
        public string ContractsAssembly
        {
            get { return typeof(DriverContract).Assembly.FullName; }
        }

        // Returns null on success, otherwise an error naming what was wrong.
        // Loads every DLL in the driver folder before loading the entry point,
        // and refuses the run if any of them fails the host's check or is bound
        // to another copy.
        public string Load(string assemblyFile, string className, string expectedType, CrossDomainCheck untrustedReason)
        {
            try
            {
                // BaseDirectory is the driver folder. Every DLL there is checked before the entry
                // assembly is touched, in case-insensitive name order, so the first failure
                // reported is the same on every run.
                var directory = AppDomain.CurrentDomain.BaseDirectory;
                foreach (var file in Directory.GetFiles(directory, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    AssemblyName name;
                    try
                    {
                        // Cheap header read only, so no assembly code executes.
                        name = AssemblyName.GetAssemblyName(file);
                    }
                    catch (BadImageFormatException)
                    {
                        // Files without a managed assembly header, such as native DLLs, are
                        // skipped rather than rejected.
                        continue;
                    }

                    // The server's check returns null to accept a file or a reason to refuse it. A
                    // null check object accepts every file.
                    var untrustedAs = untrustedReason == null ? null : untrustedReason.Invoke(file);
                    if (untrustedAs != null)
                    {
                        return "signature check failed at load: " + Path.GetFileName(file) + ": " + untrustedAs;
                    }

                    // Loading by name lets the runtime pick the GAC or another probed path.
                    // Passing the header name lets BoundElsewhere accept a matching signed GAC
                    // copy.
                    var bindingError = BoundElsewhere(Assembly.Load(name), file, name);
                    if (bindingError != null)
                    {
                        return bindingError;
                    }
                }

                var assemblyPath = Path.Combine(directory, assemblyFile);
                var driverAssemblyName = AssemblyName.GetAssemblyName(assemblyPath); // header only, no code runs

                var loaded = Assembly.Load(driverAssemblyName); // the AppDomain's applicationBase is the driver folder
                // The entry assembly is checked with no folder copy, so for it only the exact file
                // in the folder is accepted, never a GAC copy.
                var bindingMismatch = BoundElsewhere(loaded, assemblyPath, null);
                if (bindingMismatch != null)
                {
                    return bindingMismatch;
                }

                var type = loaded.GetType(className, false);
                if (type == null)
                {
                    return "class " + className + " not found in " + assemblyFile;
                }

                if (!typeof(IDataSourceDriver).IsAssignableFrom(type))
                {
                    return "class " + className + " does not implement IDataSourceDriver";
                }

                // CreateInstance runs the class's parameterless constructor. An exception thrown
                // there arrives wrapped in TargetInvocationException, which the catch below
                // unwraps.
                var instance = (IDataSourceDriver)Activator.CreateInstance(type);
                // The comparison is ordinal, so a class reporting 'sql' against 'SQL' in
                // driver.json is refused.
                if (!string.Equals(instance.Type, expectedType, StringComparison.Ordinal))
                {
                    return "class " + className + " reports type '" + instance.Type + "' but driver.json says '" + expectedType + "'";
                }

                // Both conditions must hold, because RunOutbox casts the driver to IOutboxDriver
                // and Target is a separate property.
                if (instance.Target != DriverTarget.Outbox || !(instance is IOutboxDriver))
                {
                    return "class " + className + " must be an outbox driver to run in its own AppDomain";
                }

                // _driver is set only after all checks pass, so a failed Load leaves it as it was.
                _driver = instance;
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the entry file's header, becomes a
                // message, so Load does not throw to its caller.
                var surface = ex is System.Reflection.TargetInvocationException && ex.InnerException != null
                    ? ex.InnerException
                    : ex;
                return "failed to load " + assemblyFile + ": " + surface.GetType().Name + ": " + surface.Message;
            }
        }

        public TestConnectionResult TestConnection(
            DriverRunContext context,
            IDriverDiagnostics diagnostics,
            CrossDomainCallback beforeRun)
        {
            // The context arrives here as a serialized copy, so its BeforeRun and Diagnostics are
            // empty until Attach fills them.
            Attach(context, diagnostics, beforeRun);
            try
            {
                // If Load never succeeded, _driver is null and the resulting
                // NullReferenceException comes back as a failed result, like any driver error. No
                // cancellation can reach the driver through this path.
                return _driver.TestConnection(context, System.Threading.CancellationToken.None);
            }
            catch (Exception ex)
            {
                return new TestConnectionResult
                {
                    Success = false,
                    Error = ex.GetType().Name + ": " + ex.Message,
                };
            }
        }

        public OutboxOutcome RunOutbox(
            DriverRunContext context,
            IDriverDiagnostics diagnostics,
            CrossDomainCallback beforeRun,
            CrossDomainUpload uploadManifestCsv)
        {
            // Load must have succeeded first: with a null driver the cast yields null and
            // OutboxRun.Execute throws ArgumentNullException out of this call. Errors from the
            // driver itself come back inside the outcome. A null upload wrapper is passed on as a
            // null delegate.
            Attach(context, diagnostics, beforeRun);
            return OutboxRun.Execute(
                (IOutboxDriver)_driver,
                context,
                uploadManifestCsv == null ? (Action<string>)null : uploadManifestCsv.Invoke,
                System.Threading.CancellationToken.None);
        }

        // One line per assembly this AppDomain has loaded, with the file it
        // came from.
        public string[] LoadedAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .Select(a => string.Format(
                    "{0}|{1}|{2}",
                    a.GetName().Name,
                    a.GetName().Version,
                    a.Location))
                .ToArray();
        }

        // Null when the loaded assembly is the driver folder's own file, or a
        // GAC copy from the same publisher; otherwise why it fails.
        public static string BoundElsewhere(Assembly loaded, string file, AssemblyName folderCopy)
        {
            // Both paths are normalised with GetFullPath and compared case-insensitively, so
            // relative paths or a difference in letter case still match. An empty Location never
            // matches the file.
            var location = loaded.Location;
            if (!string.IsNullOrEmpty(location) &&
                string.Equals(Path.GetFullPath(location), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // A GAC copy with the same name, culture and public key token as the
            // folder's copy counts as that copy.
            if (loaded.GlobalAssemblyCache &&
                folderCopy != null &&
                SamePublisher(loaded.GetName(), folderCopy))
            {
                return null;
            }

            // For example, a folder Foo.dll that resolved to a file elsewhere yields "Foo.dll
            // bound to another file, not the driver folder's copy".
            return Path.GetFileName(file) + " bound to " +
                   (loaded.GlobalAssemblyCache ? "the GAC" : "another file") +
                   ", not the driver folder's copy";
        }

        // Only a signed assembly can match: an empty token never does.
        private static bool SamePublisher(AssemblyName a, AssemblyName b)
        {
            // Version is not compared, so a GAC copy of any version with the same token, name and
            // culture counts as the folder's copy. A null token on the folder side is treated as
            // empty and never matches.
            var consumerKey = a.GetPublicKeyToken();
            if (consumerKey == null || consumerKey.Length == 0)
            {
                return false;
            }

            return consumerKey.SequenceEqual(b.GetPublicKeyToken() ?? new byte[0]) &&
                   string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.CultureName, b.CultureName, StringComparison.OrdinalIgnoreCase);
        }

        private static void Attach(DriverRunContext context, IDriverDiagnostics diagnostics, CrossDomainCallback beforeRun)
        {
            // This changes the context copy in this domain. BeforeRun then calls back through the
            // wrapper into the server's domain.
            context.Diagnostics = diagnostics;
            context.BeforeRun = beforeRun == null ? null : (Action)beforeRun.Invoke;
        }
    }

    // Base for the small MarshalByRefObject wrappers below. They live until
    // Disconnect releases them, rather than expiring with a lease.
    public abstract class CrossDomainProxy : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// After Disconnect, calls made through this object from another domain fail.
        /// </summary>
        public void Disconnect()
        {
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }
    }

    /// <summary>
    /// Wraps the server's per-file check for Load. The delegate stays in the creating domain and
    /// Invoke runs it there. Like the other wrappers, it rejects a null delegate at construction.
    /// </summary>
    public sealed class CrossDomainCheck : CrossDomainProxy
    {
        private readonly Func<string, string> _check;

        public CrossDomainCheck(Func<string, string> check)
        {
            _check = check ?? throw new ArgumentNullException(nameof(check));
        }

        public string Invoke(string file)
        {
            return _check(file);
        }
    }

    /// <summary>
    /// Attach turns this into the context's BeforeRun action.
    /// </summary>
    public sealed class CrossDomainCallback : CrossDomainProxy
    {
        private readonly Action _action;

        public CrossDomainCallback(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public void Invoke()
        {
            _action();
        }
    }

    /// <summary>
    /// Carries the manifest CSV upload that RunOutbox hands to OutboxRun.
    /// </summary>
    public sealed class CrossDomainUpload : CrossDomainProxy
    {
        private readonly Action<string> _upload;

        public CrossDomainUpload(Action<string> upload)
        {
            _upload = upload ?? throw new ArgumentNullException(nameof(upload));
        }

        public void Invoke(string text)
        {
            _upload(text);
        }
    }

    /// <summary>
    /// Forwards Report and Log to the wrapped diagnostics in the domain that created this object,
    /// so a driver's diagnostic calls cross back to the server.
    /// </summary>
    public sealed class CrossDomainDiagnostics : CrossDomainProxy, IDriverDiagnostics
    {
        private readonly IDriverDiagnostics _inner;

        public CrossDomainDiagnostics(IDriverDiagnostics inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public void Report(string action, string json)
        {
            _inner.Report(action, json);
        }

        public void Log(DriverLogLevel level, string message)
        {
            _inner.Log(level, message);
        }
    }
}
