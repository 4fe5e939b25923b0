/*
 * One enemy entry in a wave. eid doubles as an EnemyType key, and the two checks read that type's
 * IsCivilian and IsBoss flags from PouSmash.Instance.Enemies. The four-argument constructor copies
 * its arguments into eid, dir, sp and ca in that order.
 */
using Assets.Scripts;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;

public class EnemyDetails

{
    public EnemyDetails()
    {
        this.eid = 0;
        this.dir = 0;
        this.sp = 0;
        this.ca = 0d;
    }

    public EnemyDetails(int id, int direction, int spawnPoint, double createAfter)
    {
        this.eid = id;
        this.dir = direction;
        this.sp = spawnPoint;
        this.ca = createAfter;
    }

    public int eid { get; set; }
    public int dir { get; set; }
    public int sp { get; set; }
    public double ca { get; set; }

    public bool CheckIsCivilian()
    {
        return PouSmash.Instance.Enemies[(EnemyType)eid].IsCivilian;
    }

    public bool CheckIsBoss()
    {
        return PouSmash.Instance.Enemies[(EnemyType)eid].IsBoss;
    }
}
