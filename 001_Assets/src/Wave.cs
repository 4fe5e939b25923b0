/*
 * A numbered group of enemy entries; both getters return the live instance and list, not copies.
 */
using System.Collections.Generic;

public class Wave
{
    public Wave()
    {
        this.wid = 0;
        this.waveEnemies = new List<EnemyDetails>();
    }

    public byte wid { get; set; }
    public List<EnemyDetails> waveEnemies { get; set; }

    public Wave GetWave()
    {
        return this;
    }

    public List<EnemyDetails> GetWaveEnemies()
    {
        return this.waveEnemies;
    }
}
