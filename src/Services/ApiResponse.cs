/*
 * Generic reply envelope: success flag, message and typed payload.
 */
namespace Depo_ve_Üretim_Takip.Services
{
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public T? Data { get; set; }
    }
}
