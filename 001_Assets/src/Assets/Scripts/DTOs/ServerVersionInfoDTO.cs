/*
 * Asset bundle and server addresses, plus the optional and required version numbers as doubles.
 */
namespace Assets.Scripts.DTOs
{
    public class ServerVersionInfoDTO
    {
        public string assetBundleUrl { get; set; }
        public string serverUrl { get; set; }
        public double optionalVersion { get; set; }
        public double requiredVersion { get; set; }
    }
}
