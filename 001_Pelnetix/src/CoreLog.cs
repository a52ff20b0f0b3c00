namespace Pelnetix
{
    /// <summary>
    /// Category of the core's logger: services and models take an ILogger&lt;CoreLog&gt;.
    /// </summary>
    public class CoreLog
    {
    }
}
