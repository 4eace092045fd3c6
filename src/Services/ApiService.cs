/*
 * Posts every request as JSON to the configured API address through one shared client with a
 * 30-second timeout. The reply is read into a typed envelope with case-insensitive names.
 * Connection errors and timeouts come back as a failed envelope, not an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Depo_ve_Üretim_Takip.Services
{
    public static class ApiService
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly JsonSerializerOptions _writeOptions = new JsonSerializerOptions(); // data anahtarları yazıldığı gibi gider
        private static readonly JsonSerializerOptions _readOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// The HTTP status code is not checked; the body is parsed either way. A JSON null body
        /// returns null, and a body that is not JSON throws, since only network and timeout errors
        /// are caught.
        /// </summary>
        public static async Task<ApiResponse<T>?> ExecuteAsync<T>(ApiRequest request)
        {
            try
            {
                using var response = await _client.PostAsJsonAsync(GlobalSettings.ApiUrl, request, _writeOptions);
                return await response.Content.ReadFromJsonAsync<ApiResponse<T>>(_readOptions);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Bağlantı hatası: try/catch'i olmayan çağıranlar da mesajı gösterebilsin
                return new ApiResponse<T> { Success = false, Message = "Sunucuya bağlanılamadı: " + ex.Message };
            }
        }
    }
}
