/*
 * Holds an episode record: its int id and the int list episodeEnemies, which stays null until
 * something assigns it.
 */
using System.Collections.Generic;

namespace PouSmashLibrary.Data.Episode
{
    public class EpisodeDTO
    {
        public int episodeId;
        public List<int> episodeEnemies;

        #region not implemented
        
        private string episodeName;
        private string episodeDescription;

        private List<byte> levelIdList;
        private List<byte> waveOrder;
        #endregion
    }
}
