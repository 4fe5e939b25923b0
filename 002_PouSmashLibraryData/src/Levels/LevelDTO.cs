/*
 * Holds a level's record: an int id with name and desc strings as public fields.
 */
using System.Collections.Generic;
using PouSmashLibrary.Data.Wave;

namespace PouSmashLibrary.Data.Levels
{
    public class LevelDTO
    {
        public int id;
        public string name;
        public string desc;

        #region not implemented
        
        private List<Wave.Wave> waves;
        
        #endregion
    }
}
