/*
 * Id and display name of a storage type, referenced by warehouses.
 */
namespace Depo_ve_Üretim_Takip.Models
{
    public class StorageType
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
    }
}
