namespace Assets.Scripts.DTOs.LevelCoefficientsData
{
    // An enemy type's factors in one level
    public class CoefficientsDTO
    {
        public int eid { get; set; }
        public double mf { get; set; } // movement speed factor
    }
}
