/*
 * Exposes the app's loaded content as read-only arrays (quests, categories, sign-up questions,
 * sidekicks, strengths, achievements, reflection templates, statuses, offers, pages, onboarding
 * items) plus an HTML template string, together with the user-facing actions on that content.
 * LoadAsync fills the content. Every user action method takes a CancellationToken, and most of
 * them yield a Result<UserData>. Apart from LoadAsync, these members have the same names and
 * shapes as members of IAPIClient, except that UpdateUserDetails here accepts nullable arguments.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Pelnetix.Models
{
    public interface IAppData
    {
        Quest[] Quests { get; }
        MiniQuestCategory[] MiniQuestCategories { get; }
        IQuestion[] SignUpQuestions { get; }
        Sidekick[] Sidekicks { get; }
        Strength[] Strengths { get; }
        Achievement[] Achievements { get; }
        string HTMLTemplate { get; }
        Reflection[] ReflectionTemplates { get; }
        UserDataStatus[] Statuses { get; }
        Offer[] Offers { get; }
        Page[] Pages { get; }
        OnboardingItem[] OnboardingItems { get; }
        /// <summary>
        /// LoadAsync yields an Exception? instead of a Result, so a loading failure comes back as a
        /// value.
        /// </summary>
        Task<System.Exception?> LoadAsync(CancellationToken cancellationToken);
        Task<Result<UserData>> UpdateStep(string stepId, int? points, CancellationToken cancellationToken);
        Task<Result<UserData>> RestartStepTimer(string stepId, CancellationToken cancellationToken);
        Task<Result<UserData>> SumbitReflections(bool isAction, UserReflection[] userReflections, CancellationToken cancellationToken);
        Task<Result<UserData>> DeleteActionReflection(string[] ids, CancellationToken cancellationToken);
        Task<Result<UserData>> SumbitNote(UserNote note, CancellationToken cancellationToken);
        Task<Result<UserData>> DeleteNote(string id, CancellationToken cancellationToken);
        Task<Result<UserData>> SubmitOnboardingAnswers(IQuestion[] answeredQuestions, CancellationToken cancellationToken);
        Task<Result<UserData>> SubmitStrengths(string[] strengthIds, CancellationToken cancellationToken);
        Task<bool> RequestForgotPasswordEmail(string email, CancellationToken cancellationToken);
        /// <summary>
        /// Each of username, email and password may be null here, while the IAPIClient method of
        /// the same name takes non-null strings.
        /// </summary>
        Task<Result<UserData>> UpdateUserDetails(string? username, string? email, string? password, CancellationToken cancellationToken);
        Task<Result<UserData>> UpsertDeviceToken(string deviceID, string platform, string deviceTokenString, CancellationToken cancellationToken);
        /// <summary>
        /// These last members yield a plain bool or string? rather than a Result&lt;UserData&gt;.
        /// </summary>
        Task<string?> GetHashForString(string str, CancellationToken cancellationToken);
        Task<bool> ResendEmailValidation(string email, CancellationToken cancellationToken);
        Task<string?> RedeemCode(string code, CancellationToken cancellationToken);
        Task<string?> VerifyCode(string code, CancellationToken cancellationToken);
    }
}
