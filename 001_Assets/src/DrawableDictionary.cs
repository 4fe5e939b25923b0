/// <summary>
/// Abstract base whose protected constructor allows only subclasses to construct it.
/// </summary>
public abstract class DrawableDictionary
{
    protected DrawableDictionary() { }
}
