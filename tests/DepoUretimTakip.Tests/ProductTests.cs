/*
 * Creates products through the same calls as the product pages and checks how they are listed,
 * edited, soft-deleted and counted on the dashboard. The other test classes also use AddProduct to
 * seed products, with optional raw-material dependencies. Each test starts its own company, and
 * the dashboard test opens two companies so that rows from the first must not show in the counts
 * of the second.
 */
using Depo_ve_Üretim_Takip;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace DepoUretimTakip.Tests;

// Ürün Ekle, Ürün Düzenle, Dashboard counts.
[Collection("api")]
public class ProductTests
{
    // AddProductPage: a category from AddSimpleItemModal, then the product and its dependencies
    internal static async Task<Product> AddProduct(string name, decimal packageQuantity = 1, params ProductDependency[] dependencies)
    {
        // Every call creates a new color, unit and type. A company with two products therefore
        // holds two "Kırmızı" colors, so the category check below relies on a single AddProduct
        // call.
        var color = await StubApi.Create<ProductColor>("categories", new { Name = "Kırmızı", CategoryType = "Color", CompanyId = GlobalSettings.CurrentCompanyId });
        var unit = await StubApi.Create<Unit>("categories", new { Name = "Adet", CategoryType = "Unit", CompanyId = GlobalSettings.CurrentCompanyId });
        var type = await StubApi.Create<ProductType>("categories", new { Name = "Son Ürün", CategoryType = "Type", CompanyId = GlobalSettings.CurrentCompanyId });

        // Unlike the order tables, the keys are PascalCase here. The ids are cast to int? so the
        // anonymous properties are nullable ints.
        var product = await StubApi.Create<Product>("products", new
        {
            Code = $"PRD-{name}",
            Name = name,
            ColorId = (int?)color.Id,
            UnitId = (int?)unit.Id,
            TypeId = (int?)type.Id,
            PackageQuantity = packageQuantity,
            IsDeleted = false,
            CompanyId = GlobalSettings.CurrentCompanyId
        });
        // Each dependency becomes one row linking the new product to a material, with the amount
        // used per unit of quantity. Only MaterialProductId and ConsumedQuantity are read from the
        // passed object, and ProductId is always the new product's id.
        foreach (var dep in dependencies)
        {
            await StubApi.Create<object>("product_dependencies", new { ProductId = product.Id, MaterialProductId = dep.MaterialProductId, ConsumedQuantity = dep.ConsumedQuantity });
        }
        return product;
    }

    [Fact]
    public async Task Added_product_comes_back_with_its_category_names()
    {
        StubApi.NewCompany();
        var added = await AddProduct("Boya Kovası", 12.5m);

        var colors = (await StubApi.All<ProductColor>("categories")).Where(x => x.CategoryType == "Color").ToList();
        Assert.Equal("Kırmızı", Assert.Single(colors).Name);

        var product = Assert.Single(await StubApi.All<Product>("products"));
        Assert.Equal((added.Id, "PRD-Boya Kovası", "Boya Kovası", 12.5m), (product.Id, product.Code, product.Name, product.PackageQuantity));
        // The listed product is expected to carry the category names resolved from its ids, not
        // only the ids.
        Assert.Equal(("Kırmızı", "Adet", "Son Ürün"), (product.ColorName, product.UnitName, product.TypeName));
    }

    [Fact]
    public async Task Edited_product_keeps_its_id_and_a_deleted_one_leaves_the_lists()
    {
        StubApi.NewCompany();
        var product = await AddProduct("Kova");
        // A second color, so the edit below has something to switch to.
        var blue = await StubApi.Create<ProductColor>("categories", new { Name = "Mavi", CategoryType = "Color", CompanyId = GlobalSettings.CurrentCompanyId });

        // EditProductModal.BtnSave_Click
        await StubApi.Data<object>(new ApiRequest
        {
            Action = "update", Table = "products", Id = product.Id,
            Data = new { id = product.Id, name = "Kova 5 L", color_id = (int?)blue.Id, unit_id = product.UnitId, type_id = product.TypeId, package_quantity = 5m, company_id = GlobalSettings.CurrentCompanyId }
        });
        // The update sends no code, so the same id and the original code are expected back
        // alongside the new name, color and package quantity.
        var edited = Assert.Single(await StubApi.All<Product>("products"));
        Assert.Equal((product.Id, product.Code, "Kova 5 L", "Mavi", 5m), (edited.Id, edited.Code, edited.Name, edited.ColorName, edited.PackageQuantity));

        // EditProductPage.BtnDelete_Click: soft delete
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "products", Id = product.Id, Data = new { IsDeleted = true, CompanyId = GlobalSettings.CurrentCompanyId } });
        // A soft delete keeps the row but sets IsDeleted. The check passes when no listed product
        // is still active.
        Assert.DoesNotContain(await StubApi.All<Product>("products"), p => !p.IsDeleted);
    }

    [Fact]
    public async Task Dashboard_counts_only_the_company_s_own_open_orders_products_and_labels()
    {
        StubApi.NewCompany();
        // This product belongs to an earlier company. The second NewCompany must keep it out of
        // every count below.
        await AddProduct("Başka Firma Ürünü");

        StubApi.NewCompany();
        var customer = await StubApi.Create<Customer>("customers", new { company_name = "Yıldız Ltd.", company_id = GlobalSettings.CurrentCompanyId });
        foreach (var status in new[] { "Beklemede", "Yükleniyor", "Tamamlandı", "İptal" })
        {
            // Four orders, one per status. Each is created as "Beklemede" and then moved to its
            // status by an update, as the app does.
            var order = await StubApi.Create<Order>("orders", new { customer_id = customer.Id, status = "Beklemede", total_amount = 0.0m, company_id = GlobalSettings.CurrentCompanyId });
            await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "orders", Id = order.Id, Data = new { status, company_id = GlobalSettings.CurrentCompanyId } });
        }
        var product = await AddProduct("Kova");
        var deleted = await AddProduct("Silinen");
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "products", Id = deleted.Id, Data = new { IsDeleted = true, CompanyId = GlobalSettings.CurrentCompanyId } });
        await StubApi.Create<object>("qr_codes", new { company_id = GlobalSettings.CurrentCompanyId, qr_data = "qr-1", product_id = product.Id, quantity = 1m, status = "Boşta" });

        // DashboardPage.LoadDataAsync
        var orders = await StubApi.All<Order>("orders");
        // Anything other than "Tamamlandı" or "İptal" counts as open. That leaves "Beklemede" and
        // "Yükleniyor", so the count is 2.
        var open = orders.Where(o => o.Status != "Tamamlandı" && o.Status != "İptal").ToList();
        Assert.Single(await StubApi.All<Customer>("customers"));
        Assert.Equal(2, open.Count);
        // Of the two open orders, only "Yükleniyor" matches the loading or ready-to-ship states.
        Assert.Single(open, o => o.Status == "Yükleniyor" || o.Status == "Sevkiyata Hazır");
        // Two products were added in this company and one was soft-deleted, which leaves 1 active.
        Assert.Equal(1, (await StubApi.All<Product>("products")).Count(x => !x.IsDeleted));
        Assert.Equal("qr-1", Assert.Single(await StubApi.All<QrCode>("qr_codes")).QrData);
    }
}
