/*
 * Links one warehouse id to one product id.
 */
namespace Depo_ve_Üretim_Takip.Models
{
    public class WarehouseProduct
    {
        public int Id { get; set; }
        public int WarehouseId { get; set; }
        public int ProductId { get; set; }
    }
}
