/*
 * Enumerates three score view styles, and TimeRemaining is value zero, the default.
 */
namespace Pelnetix.Views
{
    public enum ScoreViewStyle
    {
        TimeRemaining,
        RewardNoRing,
        Reward,
    }

}
