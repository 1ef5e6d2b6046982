/*
 * Reads the Windows MachineGuid value from HKLM\SOFTWARE\Microsoft\Cryptography, trying the 64-bit
 * registry view first and the 32-bit view second, and throws InvalidOperationException when
 * neither gives a usable string.
 */
using System;
using Microsoft.Win32;

namespace PatientManager.Helpers
{
    /// <summary>
    /// Utilitaires pour récupérer un identifiant stable de la machine.
    /// </summary>
    public static class MachineIdHelper
    {
        /// <summary>
        /// Récupère l'identifiant stable de la machine Windows.
        /// </summary>
        public static string GetMachineId()
        {
            string? machineId = TryReadMachineGuid(RegistryView.Registry64, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
            if (string.IsNullOrWhiteSpace(machineId))
            {
                // An empty or whitespace-only value counts as missing here, so it also triggers
                // the 32-bit attempt.
                machineId = TryReadMachineGuid(RegistryView.Registry32, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
            }

            if (string.IsNullOrWhiteSpace(machineId))
            {
                throw new InvalidOperationException("Impossible de récupérer l'identifiant de la machine.");
            }

            return machineId!;
        }

        private static string? TryReadMachineGuid(RegistryView view, string subKey, string valueName)
        {
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var key = baseKey.OpenSubKey(subKey, false);
                // Gives null when the key is absent or the value is not a string; the catch also
                // turns any exception into null, so callers only see missing or a value.
                return key?.GetValue(valueName) as string;
            }
            catch
            {
                return null;
            }
        }
    }
}
