/*
 * Adds product and warehouse name text, empty by default, to a QR code record for display.
 */
using Depo_ve_Üretim_Takip.Models;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public class QrCodeDisplayItem : QrCode
    {
        public string ProductName { get; set; } = "";
        public string WarehouseName { get; set; } = "";
    }
}
