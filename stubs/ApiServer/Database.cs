// Stand-in for the product's backend API, which is not available here: every table is held in memory,
// starts empty, and every answer is computed from what was sent and stored. Licences are always refused.

using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ApiServer;

public sealed class Database
{
    private const string InStock = "Stoğa Eklendi";
    private const string InProduction = "Üretimde";

    private static readonly Dictionary<string, string> DateColumns = new()
    {
        ["orders"] = "orderDate",
        ["qr_codes"] = "createdAt",
        ["production_records"] = "productionDate",
        ["warehouse_movements"] = "movementDate",
        ["stock_movements"] = "movementDate",
    };

    private readonly Dictionary<string, List<JsonObject>> _tables = new();
    private readonly Dictionary<string, int> _lastIds = new();
    private readonly object _lock = new();

    public JsonObject Execute(JsonObject request)
    {
        string action = (string?)request["action"] ?? "";
        string table = (string?)request["table"] ?? "";
        int? companyId = (int?)request["companyId"];
        int? id = (int?)request["id"];
        var data = Normalize(request["data"] as JsonObject);

        lock (_lock)
        {
            return action switch
            {
                "create" => Ok(Create(table, data)),
                "getAll" => Ok(new JsonArray(Rows(table).Where(r => SameCompany(r, companyId)).Select(r => WithJoins(table, r)).ToArray<JsonNode?>())),
                "getById" => Find(table, id) is { } row ? Ok(WithJoins(table, row)) : Fail($"Kayıt bulunamadı: {table} #{id}"),
                "update" => Find(table, id) is { } row ? Ok(Store(table, row, data).DeepClone()) : Fail($"Kayıt bulunamadı: {table} #{id}"),
                "delete" => Find(table, id) is { } row && Rows(table).Remove(row) ? Ok(null) : Fail($"Kayıt bulunamadı: {table} #{id}"),
                "login" => Login(companyId, data),
                "validateLicense" => Ok(new JsonObject
                {
                    ["isValid"] = false,
                    ["message"] = "Lisans sunucusu bu ortamda yok (stub API): lisans doğrulanamadı."
                }),
                "check_dependencies" => CheckDependencies(data, companyId),
                "get_production_items" => ProductionItems((int?)data["companyId"] ?? companyId),
                "shipment_operations" => ShipmentOperations(data, id, companyId),
                "stok_sayim_duzelt" => CorrectStock(data),
                _ => Fail($"Bilinmeyen işlem: '{action}'")
            };
        }
    }

    public static JsonObject Ok(JsonNode? data) => new() { ["success"] = true, ["message"] = "", ["data"] = data };

    public static JsonObject Fail(string message) => new() { ["success"] = false, ["message"] = message, ["data"] = null };

    // company_name → companyName, CompanyId → companyId, companyId stays
    private static JsonObject Normalize(JsonObject? data)
    {
        var result = new JsonObject();
        if (data == null) return result;
        foreach (var (key, value) in data)
        {
            var parts = key.Split('_', StringSplitOptions.RemoveEmptyEntries);
            var name = string.Concat(parts.Select((p, i) => i == 0
                ? char.ToLowerInvariant(p[0]) + p[1..]
                : char.ToUpperInvariant(p[0]) + p[1..]));
            result[name] = value?.DeepClone();
        }
        return result;
    }

    private List<JsonObject> Rows(string table)
    {
        if (!_tables.TryGetValue(table, out var rows))
            _tables[table] = rows = new List<JsonObject>();
        return rows;
    }

    private JsonObject? Find(string table, int? id) => Rows(table).FirstOrDefault(r => (int?)r["id"] == id);

    private static bool SameCompany(JsonObject row, int? companyId) => (int?)row["companyId"] == companyId;

    private static decimal Number(JsonObject row, string key) => row[key] is JsonValue v && v.TryGetValue(out decimal d) ? d : 0;

    private static string Now() => DateTime.Now.ToString("s", CultureInfo.InvariantCulture);

    private static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

    private JsonObject Create(string table, JsonObject data)
    {
        _lastIds[table] = _lastIds.GetValueOrDefault(table) + 1;
        var row = new JsonObject { ["id"] = _lastIds[table] };
        if (DateColumns.TryGetValue(table, out var dateColumn)) data[dateColumn] = Now();
        if (table == "users" && !data.ContainsKey("isActive")) data["isActive"] = true;
        Rows(table).Add(row);
        return (JsonObject)Store(table, row, data).DeepClone();
    }

    // Merges data into the row (an id inside data is ignored); passwords are kept hashed,
    // and a label placed on a slot makes that slot full.
    private JsonObject Store(string table, JsonObject row, JsonObject data)
    {
        foreach (var (key, value) in data)
        {
            if (key == "id") continue;
            row[key] = table == "users" && key == "passwordHash" ? Hash((string?)value ?? "") : value?.DeepClone();
        }
        if (table == "qr_codes" && Find("warehouse_slots", (int?)row["warehouseSlotId"]) is { } slot)
            slot["isFull"] = true;
        return row;
    }

    private JsonObject WithJoins(string table, JsonObject row)
    {
        var copy = (JsonObject)row.DeepClone();
        if (table == "products")
        {
            copy["colorName"] = (string?)Find("categories", (int?)row["colorId"])?["name"] ?? "";
            copy["unitName"] = (string?)Find("categories", (int?)row["unitId"])?["name"] ?? "";
            copy["typeName"] = (string?)Find("categories", (int?)row["typeId"])?["name"] ?? "";
        }
        return copy;
    }

    private JsonObject Login(int? companyId, JsonObject data)
    {
        string hash = Hash((string?)data["password"] ?? "");
        var user = Rows("users").FirstOrDefault(u => SameCompany(u, companyId)
            && (string?)u["username"] == (string?)data["username"]
            && (string?)u["passwordHash"] == hash
            && (bool?)u["isActive"] == true);
        return user != null ? Ok(WithJoins("users", user)) : Fail("Kullanıcı adı veya şifre hatalı ya da kullanıcı pasif.");
    }

    private decimal StockOf(int? productId, int? companyId, params string[] statuses) => Rows("qr_codes")
        .Where(q => (int?)q["productId"] == productId && SameCompany(q, companyId) && statuses.Contains((string?)q["status"]))
        .Sum(q => Number(q, "quantity"));

    private JsonObject CheckDependencies(JsonObject data, int? companyId)
    {
        companyId = (int?)data["companyId"] ?? companyId;
        int? productId = (int?)data["productId"];
        decimal multiplier = Number(data, "quantity") * Number(data, "printCount");

        var shortages = new JsonArray();
        foreach (var dependency in Rows("product_dependencies").Where(d => (int?)d["productId"] == productId))
        {
            int? materialId = (int?)dependency["materialProductId"];
            decimal needed = Number(dependency, "consumedQuantity") * multiplier;
            decimal available = StockOf(materialId, companyId, InStock);
            if (needed > available)
            {
                shortages.Add(new JsonObject
                {
                    ["material_name"] = (string?)Find("products", materialId)?["name"] ?? $"#{materialId}",
                    ["needed"] = needed,
                    ["available"] = available,
                    ["shortage"] = needed - available
                });
            }
        }

        return Ok(new JsonObject
        {
            ["can_print"] = shortages.Count == 0,
            ["message"] = shortages.Count == 0 ? "Hammadde stoğu yeterli." : "Yetersiz hammadde stoğu.",
            ["shortages"] = shortages
        });
    }

    private JsonObject ProductionItems(int? companyId)
    {
        var items = Rows("qr_codes")
            .Where(q => SameCompany(q, companyId) && (string?)q["status"] == InProduction)
            .Select(q =>
            {
                var slot = Find("warehouse_slots", (int?)q["warehouseSlotId"]);
                return (JsonNode)new JsonObject
                {
                    ["quantity"] = Number(q, "quantity"),
                    ["product_name"] = (string?)Find("products", (int?)q["productId"])?["name"] ?? "",
                    ["qr_data"] = (string?)q["qrData"] ?? "",
                    ["warehouse_name"] = (string?)Find("warehouses", (int?)slot?["warehouseId"])?["name"] ?? "",
                    ["taken_at"] = (string?)q["updatedAt"] ?? (string?)q["createdAt"],
                    ["last_action"] = (string?)q["lastAction"] ?? ""
                };
            });
        return Ok(new JsonArray(items.ToArray()));
    }

    private JsonObject ShipmentOperations(JsonObject data, int? id, int? companyId)
    {
        if ((string?)data["action"] == "get_shipment_details")
        {
            int? orderId = (int?)data["id"] ?? id;
            var items = Rows("order_items").Where(i => (int?)i["orderId"] == orderId).Select(i =>
            {
                var product = Find("products", (int?)i["productId"]);
                var item = (JsonObject)i.DeepClone();
                item["productCode"] = (string?)product?["code"] ?? "";
                item["productName"] = (string?)product?["name"] ?? "";
                return (JsonNode)item;
            });
            return Ok(new JsonObject { ["data"] = new JsonArray(items.ToArray()) });
        }

        if ((string?)data["op"] == "get_active_orders_with_items")
        {
            companyId = (int?)data["companyId"] ?? companyId;
            var orders = Rows("orders")
                .Where(o => SameCompany(o, companyId) && (string?)o["status"] is not ("Tamamlandı" or "İptal"))
                .Select(o => (JsonNode)new JsonObject
                {
                    ["id"] = (int?)o["id"],
                    ["customer_id"] = (int?)o["customerId"],
                    ["customer_name"] = (string?)Find("customers", (int?)o["customerId"])?["companyName"] ?? "",
                    ["order_date"] = (string?)o["orderDate"],
                    ["status"] = (string?)o["status"],
                    ["items"] = new JsonArray(Rows("order_items").Where(i => (int?)i["orderId"] == (int?)o["id"]).Select(i =>
                    {
                        var product = Find("products", (int?)i["productId"]);
                        return (JsonNode)new JsonObject
                        {
                            ["id"] = (int?)i["id"],
                            ["product_id"] = (int?)i["productId"],
                            ["product_code"] = (string?)product?["code"] ?? "",
                            ["product_name"] = (string?)product?["name"] ?? "",
                            ["quantity"] = Number(i, "quantity"),
                            ["scanned_quantity"] = Number(i, "scannedQuantity")
                        };
                    }).ToArray())
                });
            return Ok(new JsonArray(orders.ToArray()));
        }

        return Fail("Bilinmeyen sevkiyat işlemi.");
    }

    // Makes the product's counted stock ("Stoğa Eklendi" + "Üretimde" labels) equal newQuantity
    // and writes the difference as a stock movement.
    private JsonObject CorrectStock(JsonObject data)
    {
        int? companyId = (int?)data["companyId"];
        int? productId = (int?)data["productId"];
        decimal newQuantity = Number(data, "newQuantity");
        var product = Find("products", productId);
        if (product == null) return Fail($"Ürün bulunamadı: #{productId}");

        decimal difference = newQuantity - StockOf(productId, companyId, InStock, InProduction);
        if (difference > 0)
        {
            Create("qr_codes", new JsonObject
            {
                ["companyId"] = companyId,
                ["productId"] = productId,
                ["qrData"] = $"sayim-{DateTime.Now:yyMMddHHmmss}-{_lastIds.GetValueOrDefault("qr_codes") + 1}",
                ["quantity"] = difference,
                ["status"] = InStock,
                ["userId"] = (int?)data["userId"]
            });
        }
        else
        {
            decimal remaining = -difference;
            foreach (var qr in Rows("qr_codes").Where(q => (int?)q["productId"] == productId && SameCompany(q, companyId)
                         && (string?)q["status"] is InStock or InProduction).OrderBy(q => (string?)q["status"] == InStock ? 0 : 1))
            {
                if (remaining <= 0) break;
                decimal taken = Math.Min(remaining, Number(qr, "quantity"));
                qr["quantity"] = Number(qr, "quantity") - taken;
                qr["updatedAt"] = Now();
                remaining -= taken;
            }
        }

        var movement = Create("stock_movements", new JsonObject
        {
            ["companyId"] = companyId,
            ["productId"] = productId,
            ["quantity"] = Math.Abs(difference),
            ["movementType"] = difference >= 0 ? "IN" : "OUT",
            ["description"] = (string?)data["description"] ?? "",
            ["userId"] = (int?)data["userId"],
            ["productName"] = (string?)product["name"] ?? "",
            ["userName"] = (string?)Find("users", (int?)data["userId"])?["fullName"] ?? ""
        });
        return Ok(movement);
    }
}
