/*
 * Holds a bonus level's wave and coefficient lists. GetBonusLevel returns this same instance, not
 * a copy.
 */
using System.Collections.Generic;
using Assets.Scripts.DTOs.LevelCoefficientsData;

namespace Assets.Scripts.DTOs
{
    public class BonusLevelDTO
    {
        public List<Wave> waves { get; set; }
        public List<CoefficientsDTO> coefficients { get; set; }

        public BonusLevelDTO GetBonusLevel()
        {
            return this;
        }
    }
}
