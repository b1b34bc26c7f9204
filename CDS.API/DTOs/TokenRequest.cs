/*
 * Holds one code string sent by a client; it is empty when none is bound.
 */
namespace CDS.API.DTOs
{
    public class TokenRequest
    {
        public string Code { get; set; } = string.Empty;
    }
}
