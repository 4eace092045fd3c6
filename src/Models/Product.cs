/*
 * Product with its code, name, optional color, unit and type ids, package quantity and soft-delete
 * flag, plus the materials consumed when it is produced.
 */
using System;
using System.Collections.Generic;

namespace Depo_ve_Üretim_Takip.Models
{
    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public int? ColorId { get; set; }
        public int? UnitId { get; set; }
        public int? TypeId { get; set; }
        public decimal PackageQuantity { get; set; } = 1;
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }

        // JOIN ile dolduruluyor (API'den gelmiyor, frontend'de eşleştirilecek)
        public string ColorName { get; set; } = "";
        /// <summary>
        /// Like ColorName, these name fields stay empty strings until they are filled from the
        /// matching ids.
        /// </summary>
        public string UnitName { get; set; } = "";
        public string TypeName { get; set; } = "";

        // Bu ürün üretilirken stoktan düşülecek hammadde/girdiler
        public List<ProductDependency> Dependencies { get; set; } = new();
    }
}
