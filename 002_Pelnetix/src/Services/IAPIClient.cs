/*
 * Declares the calls the app makes to its backend. These cover loading app data, sign-up (with a
 * simulation flag), signing in by email and password, fetching user data, step progress and
 * timers, reflections, notes, onboarding answers, strengths, account details, device tokens, codes
 * and in-app purchases. Most calls take a CancellationToken and yield Result<UserData>, which
 * carries the user's updated state. Some return a bare bool or string? instead. The purchase and
 * health-check calls take no token and return a plain Task.
 */
using System.Threading;
using System.Threading.Tasks;
using Pelnetix.Models;

namespace Pelnetix.Services
{
    public interface IAPIClient
    {
        Task<Result<IAppData>> LoadAppDataAsync(CancellationToken cancellationToken);
        /// <summary>
        /// The simulation flag is passed straight through from IAuthManager.SignUp.
        /// </summary>
        Task<Result<UserData>> ExecuteSignUpAsync(SignUp signUp, bool simulation, CancellationToken cancellationToken);
        Task<Result<UserData>> LoadUserAsync(string email, string password, CancellationToken cancellationToken);
        Task<Result<UserData>> GetUserData(CancellationToken cancellationToken);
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
        /// All three arguments are non-nullable here, unlike the IAppData method of the same name.
        /// </summary>
        Task<Result<UserData>> UpdateUserDetails(string username, string email, string password, CancellationToken cancellationToken);
        Task<Result<UserData>> UpsertDeviceToken(string deviceID, string platform, string deviceTokenString, CancellationToken cancellationToken);
        Task<string?> GetHashForString(string str, CancellationToken cancellationToken);
        Task<bool> ResendEmailValidation(string email, CancellationToken cancellationToken);
        Task<string?> RedeemCode(string code, CancellationToken cancellationToken);
        Task<string?> VerifyCode(string code, CancellationToken cancellationToken);
        /// <summary>
        /// These calls return a Task with no result value, so callers see only completion or a
        /// fault.
        /// </summary>
        Task TransactionHealthCheck();
        /// <summary>
        /// Apple calls take a product ID, transaction ID and receipt data, and Google calls take a
        /// product ID, purchase token and order ID. The unlock variants add the level or quest ID.
        /// </summary>
        Task SubmitAppleTransaction(string productID, string transactionID, string receiptData);
        Task SubmitAppleSubscription(string productID, string transactionID, string receiptData);
        Task SubmitAppleLevelUnlock(string productID, string transactionID, string receiptData, string levelID);
        Task SubmitAppleQuestUnlock(string productID, string transactionID, string receiptData, string questID);
        Task SubmitGoogleTransaction(string productID, string purchaseToken, string orderID);
        Task SubmitGoogleSubscription(string productID, string purchaseToken, string orderID);
        Task SubmitGoogleLevelUnlock(string productID, string purchaseToken, string orderID, string levelID);
        Task SubmitGoogleQuestUnlock(string productID, string purchaseToken, string orderID, string questID);
    }
}
