/*
 * Builds a machine fingerprint from the Windows machine GUID, machine name and processor count.
 * Renaming the computer changes the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Depo_ve_Üretim_Takip.Services
{
    public static class HardwareId
    {
        // Bu bilgisayar için her çağrıda aynı kimlik: Windows MachineGuid + makine adı + işlemci sayısı
        public static string Get()
        {
            string? machineGuid = OperatingSystem.IsWindows()
                ? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string
                : null;
            string raw = $"{machineGuid}|{Environment.MachineName}|{Environment.ProcessorCount}";
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
            // Keeps the first 16 of the 32 hash bytes, giving a 32-character uppercase hex string.
            return Convert.ToHexString(hash, 0, 16);
        }
    }
}
