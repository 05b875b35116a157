/*
 * Records a worksheet's protection state and settings, lifts protection, and can later reapply it
 * with the same settings. TryUnprotect must run first, since TryProtect and
 * TryProtectDrawingObjects do nothing until it has filled the fields.
 */
using Microsoft.Office.Interop.Excel;
using Talvezo.DotNet.Utils.Logging;

namespace ExcelExtensions
{
    public class ProtectionHelper
    {
        private readonly _Worksheet _sheet;
        private bool _isProtected;
        private ProtectionSettings _settings;

        public ProtectionHelper(_Worksheet sheet)
        {
            _sheet = sheet;
        }

        public void TryUnprotect()
        {
            _settings = _sheet.TryGetProtectionSettings();
            _isProtected = _sheet.TryGetIsProtected();
            if (!_isProtected)
            {
                return;
            }
            LogHelper.Info("Sheet " + _sheet.Name + " is protected - need to unprotect it");
            _sheet.SafeUnProtect();
        }

        public void TryProtect()
        {
            // Reprotects only if the sheet was protected when TryUnprotect ran.
            if (_sheet != null && _isProtected && _settings != null)
            {
                _sheet.TrySafeProtect(_settings);
            }
        }

        public void TryProtectDrawingObjects()
        {
            if (_sheet != null && _settings != null)
            {
                bool isProtectDrawingObjects = _settings.ProtectDrawingObjects;

                // Forces drawing-object protection for this one call, even on a sheet that was not
                // protected before. The flag is then restored so a later TryProtect uses the
                // recorded value.
                _settings.ProtectDrawingObjects = true;
                _sheet.TrySafeProtect(_settings);
                _settings.ProtectDrawingObjects = isProtectDrawingObjects;
            }
        }
    }
}
