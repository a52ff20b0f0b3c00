/*
 * Enumerates three progress styles, and NotStarted is value zero, the default.
 */
namespace Pelnetix.Views
{
    public enum MiniQuestViewStyle
    {
        NotStarted,
        InProgress,
        Completed,
    }

}
