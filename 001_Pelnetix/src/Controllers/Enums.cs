/*
 * Enumerations for completion kinds, view and list modes, registration, and step and strength
 * types.
 */
namespace Pelnetix.Controllers
{
    public enum CompletionType {
        Level,
        Quest,
        MiniQuest,
        Status,
    }

    public enum MiniQuestsMode
    {
        InProgress = 0,
        All
    }

    public enum QuestViewMode { Complete, InProgress, Upcoming, None}

    public enum RegistrationMode { SignUp, LogIn }

    public enum StepType { Learning, Test, Mission, Reflection }

    public enum StrengthType { Top, Bottom }
}
