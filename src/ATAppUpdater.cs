/// <summary>
/// Version check accepts its prompt texts and locale but does nothing.
/// </summary>
public class ATAppUpdater
{
    public static void CheckVersion(string locale, string confirm, string later, string description, string title)
    {
    }
}
