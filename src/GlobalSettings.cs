/*
 * Holds app-wide state in static properties. Session fields live only in memory. Persistent fields
 * read and write through a private SettingsFile object saved as settings.json beside the
 * executable, and serial device settings go to comport.txt. Load must run before persistent values
 * are read, or only defaults are seen; Save writes them back. HasPermission combines the session
 * role with the stored permission list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Depo_ve_Üretim_Takip
{
    public static class GlobalSettings
    {
        private static string SettingsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
        // EtiketlerPage.PrintLabel bu dosyayı okur: 1. satır port, 2. satır baud
        private static string ComPortPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "comport.txt");

        /// <summary>
        /// Starts with defaults so the properties work before Load runs. Load swaps in a whole new
        /// object, which is why the properties always go through this field instead of caching
        /// values.
        /// </summary>
        private static SettingsFile _settings = new SettingsFile();

        // Oturum
        public static int CurrentUserId { get; set; }
        public static string CurrentUserName { get; set; } = "";
        public static string Role { get; set; } = "";
        public static string PagePermissions { get; set; } = ""; // AddPersonelModal'ın yazdığı JSON etiket listesi

        // Kalıcı ayarlar (settings.json)
        public static int CurrentCompanyId { get => _settings.CompanyId; set => _settings.CompanyId = value; }
        public static string CurrentCompanyName { get => _settings.CompanyName; set => _settings.CompanyName = value; }
        public static string LicenseKey { get => _settings.LicenseKey; set => _settings.LicenseKey = value; }
        public static string ApiUrl { get => _settings.ApiUrl; set => _settings.ApiUrl = value; }
        public static string UpdateUrl { get => _settings.UpdateUrl; set => _settings.UpdateUrl = value; }

        // Etiket Tasarımı
        public static double LabelWidthMm { get => _settings.LabelWidthMm; set => _settings.LabelWidthMm = value; }
        public static double LabelHeightMm { get => _settings.LabelHeightMm; set => _settings.LabelHeightMm = value; }
        public static int LabelOrientation { get => _settings.LabelOrientation; set => _settings.LabelOrientation = value; } // 0 = Dikey, 1 = Yatay

        // Cihaz ayarları (comport.txt)
        public static string SavedComPort { get; set; } = "";
        public static int SavedBaudRate { get; set; } = 9600;

        /// <summary>
        /// The admin role passes every check. Otherwise PagePermissions must parse as a JSON string
        /// array containing the tag, compared case-sensitively: "[\"Stok\"]" grants "Stok" but not
        /// "stok". An empty string or malformed JSON throws JsonException and so denies.
        /// </summary>
        public static bool HasPermission(string tag)
        {
            if (Role == "admin") return true;
            try
            {
                var tags = JsonSerializer.Deserialize<List<string>>(PagePermissions);
                return tags?.Contains(tag) == true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public static void Load()
        {
            if (File.Exists(SettingsPath))
                _settings = JsonSerializer.Deserialize<SettingsFile>(File.ReadAllText(SettingsPath)) ?? new SettingsFile();

            if (File.Exists(ComPortPath))
            {
                var lines = File.ReadAllLines(ComPortPath);
                SavedComPort = lines.FirstOrDefault() ?? "";
                // The baud rate falls back to 9600 when the second line is missing or not an
                // integer, so a file with only "COM3" gives COM3 at 9600.
                SavedBaudRate = lines.Length >= 2 && int.TryParse(lines[1], out int baud) ? baud : 9600;
            }
        }

        public static void Save()
        {
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(_settings, new JsonSerializerOptions { WriteIndented = true }));

            // An empty port skips writing, so the last saved device settings stay on disk.
            if (!string.IsNullOrEmpty(SavedComPort))
                File.WriteAllLines(ComPortPath, new[] { SavedComPort, SavedBaudRate.ToString() });
        }

        /// <summary>
        /// These initializers are what a missing settings file yields: a 100 by 60 mm label with
        /// orientation 0.
        /// </summary>
        private class SettingsFile
        {
            public int CompanyId { get; set; }
            public string CompanyName { get; set; } = "";
            public string LicenseKey { get; set; } = "";
            public string ApiUrl { get; set; } = "http://localhost:5080/api";
            public string UpdateUrl { get; set; } = "";
            public double LabelWidthMm { get; set; } = 100;
            public double LabelHeightMm { get; set; } = 60;
            public int LabelOrientation { get; set; }
        }
    }
}
