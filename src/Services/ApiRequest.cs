/*
 * Shapes the JSON body sent to the server: an action name plus optional table, company, record id
 * and free-form data, with lowercase property names fixed by attributes.
 */
using System.Text.Json.Serialization;

namespace Depo_ve_Üretim_Takip.Services
{
    public class ApiRequest
    {
        [JsonPropertyName("action")] public string Action { get; set; } = "";
        [JsonPropertyName("table")] public string? Table { get; set; }
        [JsonPropertyName("companyId")] public int? CompanyId { get; set; }
        [JsonPropertyName("id")] public int? Id { get; set; }

        // Anahtarlar çağıranın yazdığı gibi gider (snake_case, camelCase ya da PascalCase)
        [JsonPropertyName("data")] public object? Data { get; set; }
    }
}
