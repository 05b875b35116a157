/*
 * Decides whether a file may be trusted in two stages. First, WinVerifyTrust, called through the
 * nested WinTrust class, must accept the file's Authenticode signature. Then the signing
 * certificate's subject must name an organization from the fixed Talvezo list or from the extra
 * list given to the constructor. IsTrusted runs these checks in order and stops at the first
 * failure, returning false with a reason string. Matching parses the subject's distinguished name
 * and compares each O= value case-insensitively. The static IsTalvezoSubject and IsTrustedSubject
 * apply the same matching to a bare subject string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Talvezo.SyncToAll.Drivers
{
    // Checks that a driver DLL carries a valid Authenticode signature from Talvezo or a configured publisher
    // before it is loaded into the SyncToAll process.
    public sealed class AuthenticodeVerifier : ISignatureVerifier
    {
        /// <summary>
        /// With no extra organizations, only the two Talvezo names are trusted.
        /// </summary>
        public AuthenticodeVerifier()
            : this(Enumerable.Empty<string>())
        {
        }

        // Publishers trusted in addition to Talvezo.
        public AuthenticodeVerifier(IEnumerable<string> additionalOrganizations)
        {
            // Talvezo names come first, so IsTrusted can count the extras by skipping
            // TalvezoOrganizations.Length. A null list counts as empty, blank names are dropped
            // and the rest are trimmed: [" A ", " "] gives { "Talvezo", "Talvezo Ltd", "A" }.
            _trustedOrganizations = TalvezoOrganizations
                .Concat(Enumerable.Where(additionalOrganizations ?? Enumerable.Empty<string>(), o => !string.IsNullOrWhiteSpace(o)).Select(o => o.Trim()))
                .ToArray();
        }

        /// <summary>
        /// reason is null exactly when the result is true; each failure path sets its own message
        /// before returning false.
        /// </summary>
        public bool IsTrusted(string filePath, out string reason)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                reason = "file not found";
                return false;
            }

            var trust = WinTrust.Verify(filePath);
            // Any non-zero result ends the check; the message pairs Describe's text with the code
            // as eight hex digits.
            if (trust != WinTrust.TrustOk)
            {
                reason = $"Authenticode signature is not valid: {WinTrust.Describe(trust)} (0x{trust:X8})";
                return false;
            }

            X509Certificate2 signingCertificate;
            try
            {
                // The signer certificate is wrapped in X509Certificate2 to get SubjectName as a
                // parsed distinguished name, and the original object is disposed at once.
                using (var signer = X509Certificate.CreateFromSignedFile(filePath))
                {
                    signingCertificate = new X509Certificate2(signer);
                }
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                reason = $"cannot read the signing certificate: {e.Message}";
                return false;
            }

            using (signingCertificate)
            {
                if (!IsTrustedSubject(signingCertificate.SubjectName, _trustedOrganizations))
                {
                    // Equal lengths mean no extra publishers were configured, so the message names
                    // Talvezo only; otherwise it lists the extras joined by semicolons.
                    reason = _trustedOrganizations.Length == TalvezoOrganizations.Length
                        ? $"signed by '{signingCertificate.Subject}', not by Talvezo"
                        : $"signed by '{signingCertificate.Subject}', not by Talvezo or a trusted publisher ("
                          + string.Join("; ", _trustedOrganizations.Skip(TalvezoOrganizations.Length)) + ")";
                    return false;
                }
            }

            reason = null;
            return true;
        }

        /// <summary>
        /// Matches only the two built-in Talvezo names.
        /// </summary>
        internal static bool IsTalvezoSubject(string subject)
        {
            return IsTrustedSubject(subject, Enumerable.Empty<string>());
        }

        /// <summary>
        /// A subject that the parser rejects with CryptographicException counts as not trusted
        /// instead of throwing.
        /// </summary>
        internal static bool IsTrustedSubject(string subject, IEnumerable<string> additionalOrganizations)
        {
            try
            {
                // Parsing the distinguished name rather than searching the Subject string, so that a quoted "O=" value carrying
                // a comma does not hide the real organization -- "O=\"Talvezo, Malicious\"" does not mean Talvezo.
                return IsTrustedSubject(
                    new X500DistinguishedName(subject),
                    TalvezoOrganizations.Concat(additionalOrganizations).ToArray());
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }

        private static bool IsTrustedSubject(X500DistinguishedName subject, string[] organizations)
        {
            // Format(true) puts each component on its own line, so every O= value is seen
            // separately. Spaces, quotes and a trailing dot are stripped, so O="Talvezo Ltd."
            // becomes Talvezo Ltd and matches. Configured names get the same trim and trailing-dot
            // removal, and one match among all O= values is enough.
            return subject.Format(true)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim())
                .Where(l => l.StartsWith("O=", StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring(2).Trim().Trim('"').Trim().TrimEnd('.'))
                .Any(o => organizations.Any(d => string.Equals(o, d.Trim().TrimEnd('.'), StringComparison.OrdinalIgnoreCase)));
        }

        // The only publisher whose drivers ship with SyncToAll.
        private static readonly string[] TalvezoOrganizations = { "Talvezo", "Talvezo Ltd" };

        /// <summary>
        /// Talvezo names followed by the cleaned extra publishers, fixed at construction.
        /// </summary>
        private readonly string[] _trustedOrganizations;

        // Microsoft's Authenticode verification through WinTrust.
        // X509Certificate.CreateFromSignedFile only reads the signing certificate, it does not verify the signed hash.
        private static class WinTrust
        {
            // Returned by WinVerifyTrust for a trusted file.
            public const int TrustOk = 0;

            /// <summary>
            /// Action identifier passed unchanged to both WinVerifyTrust calls.
            /// </summary>
            private static readonly System.Guid GenericVerifyV2 = new System.Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
            private static readonly IntPtr NoUiWindow = new IntPtr(-1);
            /// <summary>
            /// Values placed in WintrustData: no UI, no revocation choice, a file as the subject,
            /// and the verify-then-close state actions.
            /// </summary>
            private const uint WtdUiNone             = 2;
            private const uint WtdRevokeNone         = 0;
            private const uint WtdChoiceFile         = 1;
            private const uint WtdStateActionVerify  = 1;
            private const uint WtdStateActionClose   = 2;
            // Provider flags for the certificate chain checks.
            private const uint WtdRevocationCheckNone     = 0x00000010; // do not ask for a CRL or OCSP reply
            private const uint WtdCacheOnlyUrlRetrieval   = 0x00001000; // fail rather than fetch an embedded URL

            /// <summary>
            /// The Guid is marshalled as a pointer and the data is passed by reference, so
            /// WinVerifyTrust can write its state handle back into the caller's struct.
            /// </summary>
            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] System.Guid pgActionID, ref WintrustData pWVTData);

            /// <summary>
            /// Returns WinVerifyTrust's raw result, with TrustOk for a trusted file.
            /// </summary>
            public static int Verify(string filePath)
            {
                // The path and WintrustFileInfo live in unmanaged memory because WintrustData only
                // carries pointers to them; finally frees both even if a call throws.
                var pathPtr = Marshal.StringToHGlobalUni(filePath);
                var fileInfo = IntPtr.Zero;
                try
                {
                    fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WintrustFileInfo)));
                    Marshal.StructureToPtr(new WintrustFileInfo
                    {
                        cbStruct = (uint)Marshal.SizeOf(typeof(WintrustFileInfo)),
                        pcwszFilePath = pathPtr
                    }, fileInfo, false);

                    var data = new WintrustData
                    {
                        cbStruct = (uint)Marshal.SizeOf(typeof(WintrustData)),
                        dwUIChoice = WtdUiNone,
                        fdwRevocationChecks = WtdRevokeNone,
                        dwProvFlags = WtdCacheOnlyUrlRetrieval | WtdRevocationCheckNone,
                        dwUnionChoice = WtdChoiceFile,
                        pFile = fileInfo,
                        dwStateAction = WtdStateActionVerify
                    };
                    var result = WinVerifyTrust(NoUiWindow, GenericVerifyV2, ref data);

                    // The same data is reused because it now holds the state handle from the
                    // verify call, which this close call releases; its return value is ignored.
                    data.dwStateAction = WtdStateActionClose;
                    WinVerifyTrust(NoUiWindow, GenericVerifyV2, ref data);

                    return result;
                }
                finally
                {
                    // fileInfo stays zero if AllocHGlobal throws, so it is freed only when it was
                    // allocated.
                    if (fileInfo != IntPtr.Zero)
                        Marshal.FreeHGlobal(fileInfo);
                    Marshal.FreeHGlobal(pathPtr);
                }
            }

            public static string Describe(int result)
            {
                // The cast to uint lets the cases be written as unsigned hex values above
                // int.MaxValue. Unlisted codes give the generic message.
                switch ((uint)result)
                {
                    case 0x800B0100: return "no signature";
                    case 0x800B0101: return "certificate expired";
                    case 0x800B0109: return "certificate chain ends in an untrusted root";
                    case 0x800B0111: return "certificate explicitly distrusted";
                    case 0x80096010: return "file does not match its signature";
                    case 0x800B0004: return "subject not trusted";
                    case 0x800B0003: return "unknown file format";
                    default: return "verification failed";
                }
            }

            // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
            private struct WintrustData
            {
                /// <summary>
                /// Fields follow the native structure's order because the struct is marshalled by
                /// position; reordering or removing one would misplace every later field.
                /// </summary>
                public uint cbStruct;
                public IntPtr pPolicyCallbackData;
                public IntPtr pSIPClientData;
                public uint dwUIChoice;
                public uint fdwRevocationChecks;
                public uint dwUnionChoice;
                public IntPtr pFile;
                public uint dwStateAction;
                public IntPtr hWVTStateData;
                public IntPtr pwszURLReference;
                public uint dwProvFlags;
                public uint dwUIContext;
                public IntPtr pSignatureSettings;
            }

            // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_file_info
            private struct WintrustFileInfo
            {
                /// <summary>
                /// Same positional layout rule; only cbStruct and the path pointer are set, so the
                /// handle and known-subject fields stay zero.
                /// </summary>
                public uint cbStruct;
                public IntPtr pcwszFilePath;
                public IntPtr hFile;
                public IntPtr pgKnownSubject;
            }
        }
    }
}
