using System.Collections.Generic;

namespace PouSmashLibrary.Data.Episode
{
    public class EpisodeDTO
    {
        #region not implemented
        
        private byte id;
        private string episodeName;
        private string episodeDescription;

        private List<byte> levelIdList;
        private List<byte> waveOrder;
        #endregion
    }
}
