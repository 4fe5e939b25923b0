/// <summary>
/// Holds the home base level; UserData takes this object straight from the DTO.
/// </summary>
public class UserHomeBase
{
    public UserHomeBase()
    {
    }

    public int level { get; set; }
}
