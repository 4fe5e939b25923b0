/*
 * Registration result that holds a single string id.
 */
namespace Assets.Scripts.DTOs
{
    public class RegisterDTO
    {
        public string id { get; set; }
    }
}
