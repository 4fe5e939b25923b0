namespace PouSmashLibrary.Data
{
    public class GeneralInfoDto
    {
        public Config clientConfigData;

        public int ServerReturnCode;
    }
}
