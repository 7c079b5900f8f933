/*
 * Error page model; ShowRequestId is true only for a non-empty RequestId.
 */
namespace WxCheckMvc.Models
{
    public class ErrorViewModel
    {
        public string? RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
