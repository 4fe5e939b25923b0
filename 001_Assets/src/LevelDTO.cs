using System.Collections.Generic;
using Assets.Scripts.DTOs.LevelCoefficientsData;

// The library's LevelDTO (id, name, desc) with the parts that are the game's own types
public class LevelDTO : PouSmashLibrary.Data.Levels.LevelDTO
{
    public List<Wave> waves { get; set; }
    public List<CoefficientsDTO> coefficients { get; set; }

    public LevelDTO GetLevel()
    {
        return this;
    }
}
