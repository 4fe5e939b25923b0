namespace PouSmashLibrary.Data.Enemy
{
    public class EnemyDTO
    {
        #region not implemented

        private int id;
        private string name;
        private string code;
        
        private int acceleration;
        private int deceleration;
        private int walkingSpeed;
        private int runningSpeed;

        #endregion
    }
}
