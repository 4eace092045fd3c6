/*
 * Adds a display label to a warehouse slot: slot 3 becomes "Alan 3".
 */
using Depo_ve_Üretim_Takip.Models;

namespace Depo_ve_Üretim_Takip.Views.Depo
{
    public class SlotDisplayItem : WarehouseSlot
    {
        public string SlotDisplayName => $"Alan {SlotNumber}";
    }
}
