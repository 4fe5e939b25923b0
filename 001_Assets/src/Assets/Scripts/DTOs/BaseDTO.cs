/*
 * Base type carrying an integer code returned by the server.
 */
namespace Assets.Scripts.DTOs
{
    public class BaseDTO
    {
        public int ServerReturnCode;
    }
}
