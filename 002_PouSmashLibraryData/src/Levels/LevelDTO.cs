using System.Collections.Generic;
using PouSmashLibrary.Data.Wave;

namespace PouSmashLibrary.Data.Levels
{
    public class LevelDTO
    {
        #region not implemented
        
        private byte id;
        private string levelName;
        private string levelDescription;
        private List<Wave.Wave> waves;
        
        #endregion
    }
}
