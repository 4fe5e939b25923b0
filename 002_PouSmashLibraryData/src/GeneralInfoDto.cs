namespace PouSmashLibrary.Data
{
    // The config's type is the game's own: the game reads GeneralInfoDto<its Config>
    public class GeneralInfoDto<TConfig>
    {
        public TConfig clientConfigData;

        public int ServerReturnCode;
    }

    public class GeneralInfoDto : GeneralInfoDto<Config>
    {
    }
}
