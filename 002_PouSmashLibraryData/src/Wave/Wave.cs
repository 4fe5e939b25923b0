/*
 * Declares a wave class with a private byte id and int list.
 */
using System.Collections.Generic;

namespace PouSmashLibrary.Data.Wave
{
    public class Wave
    {
        #region not implemented
        
        private byte id;
        
        private List<int> enemyList;
        
        #endregion
    }
}
