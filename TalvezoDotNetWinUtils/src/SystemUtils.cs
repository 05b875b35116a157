/*
 * Exposes machine facts: the MachineGuid value from the LocalMachine cryptography key, the windir
 * environment variable, and the display scaling. The GUID and the scaling are computed on first
 * use and cached in static fields. GetWindowsScalingFactor relies on GetWindowsScaling having
 * filled _screenDPIRatio.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Win32;

namespace Talvezo.DotNet.WinUtils
{
    /// <summary>
    /// good for 100,125,150,175 => 175+ are 240
    /// </summary>
    public static class SystemUtils
    {
        private static string _machineGuid;

        public static string MachineGuid
        {
            get
            {
                // A null read is not cached, so a missing value is looked up again on every
                // access.
                if (_machineGuid == null)
                {
                    _machineGuid = RegistryUtils.Read3264ValueAsString(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
                }

                return _machineGuid;
            }
        }

        public static string WinDir
        {
            get
            {
                // Read fresh on every access, with no caching.
                return Environment.GetEnvironmentVariable("windir");
            }
        }

        public static decimal GetWindowsScalingFactor()
        {
            // Called to fill _screenDPIRatio before the ratio is converted; the default of 1
            // applies only if the ratio is still null.
            GetWindowsScaling();
            return _screenDPIRatio.ToDecimalOrDefault(1);
        }

        /// <summary>
        /// Both are set together on the first GetWindowsScaling call and kept for the life of the
        /// process, so later DPI changes are not picked up.
        /// </summary>
        private static ScreenDPI? _screenDPI;
        private static float? _screenDPIRatio;

        public static ScreenDPI GetWindowsScaling()
        {
            if (!_screenDPI.HasValue)
            {
                // The scaling is the screen's DPI against the 96 DPI of 100%.
                using var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                // Example: DpiX 120 gives 125 and screen125; DpiX 192 gives 200, which matches no
                // listed step and lands in screen240 with ratio 2.4. The int cast truncates, so
                // 100.9 becomes 100.
                double currentScaling = graphics.DpiX * 100 / 96;
                int currentScalingInt = (int)currentScaling;

                if (currentScalingInt <= 100)
                {
                    _screenDPI = ScreenDPI.screen100;
                    _screenDPIRatio = 1;
                }
                else if (currentScalingInt == 125)
                {
                    _screenDPI = ScreenDPI.screen125;
                    _screenDPIRatio = 1.25f;
                }
                else if (currentScalingInt == 150)
                {
                    _screenDPI = ScreenDPI.screen150;
                    _screenDPIRatio = 1.5f;
                }
                else if (currentScalingInt == 175)
                {
                    _screenDPI = ScreenDPI.screen175;
                    _screenDPIRatio = 1.75f;
                }
                else
                {
                    _screenDPI = ScreenDPI.screen240;
                    _screenDPIRatio = 2.4f;
                }
            }

            return _screenDPI.Value;
        }
    }
}
