/*
 * Progress states from Hidden (-2) to Complete (2); default(Status) is NotStarted.
 */
namespace Pelnetix.Models
{
    public enum Status
    {
        Hidden = -2,
        Locked = -1,
        NotStarted = 0,
        InProgress = 1,
        Complete = 2
    }
}
