/*
 * Stands in for the back-end client: each call waits a fixed delay and then answers from local
 * sources. Sign-up stores the email as a settings key with the name as its value. Sign-in accepts
 * any email found as such a key. The user-data calls ignore their arguments and parse the embedded
 * MockUserData.json resource again, so every one returns the same snapshot. Purchase and
 * health-check calls only wait. App-data loading, code redemption and code verification throw
 * NotSupportedException.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Reflection;
using Pelnetix.Models;

namespace Pelnetix.Services;

public class MockAPIClient : IAPIClient
{
    public MockAPIClient(ILogger<CoreLog> log, ISettings settings)
    {
        Log = log;
        Settings = settings;
    }

    private ILogger Log { get; }

    private ISettings Settings { get; }

    public async Task<Result<IAppData>> LoadAppDataAsync(CancellationToken cancellationToken)
    {
        // Awaiting a completed task keeps the method asynchronous. The exception below therefore
        // reaches the caller through the returned task, not synchronously at the call.
        await Task.CompletedTask;

        throw new NotSupportedException();
    }

    public async Task<Result<UserData>> ExecuteSignUpAsync(SignUp signUp, bool simulaton, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-sending a new sign-up to the API...");
        // The delay is not given the cancellation token, and no method here checks it. Cancelling
        // does not shorten or stop a call.
        await Task.Delay(2000);

        // The email becomes a settings key whose value is the name. LoadUserAsync later checks
        // only that this key exists. Settings.Password is set to the name as well.
        Settings.SetString(signUp.Email, signUp.Name);
        Settings.Email = signUp.Email;
        Settings.Password = signUp.Name;

        // The result is the fixed resource snapshot, not data built from this sign-up.
        return await this.GetUserData(cancellationToken);
    }

    public async Task<Result<UserData>> LoadUserAsync(string email, string password, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading existing user...");
        await Task.Delay(2000);

        // Any non-null stored value for the key counts as a match. The password argument is never
        // compared; it is only stored as given.
        var validEmail = Settings.GetString(email);

        if(validEmail != null) {
            Settings.Email = email;
            Settings.Password = password;
            return await this.GetUserData(cancellationToken);
        }
        else
        {
            // Failure is reported as a Result with a null value and an error, not by throwing.
            return new Result<UserData>(null, new Exception("No user matching the supplied credentials could be found."));
        }
    }

    public async Task<Result<UserData>> GetUserData(CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);


        string str = "";
        // The resource must be embedded in this same assembly under exactly this manifest name. If
        // the name does not match, GetManifestResourceStream returns null and the StreamReader
        // constructor throws ArgumentNullException.
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        // The document is parsed fresh on each call and is not disposed here, which keeps
        // RootElement usable after the method returns.
        JsonDocument doc = JsonDocument.Parse(str);

        // The cast back to ILogger<CoreLog> holds because the constructor only accepts that type
        // for Log.
        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// Neither stepId nor points is read. The result matches GetUserData.
    /// </summary>
    public async Task<Result<UserData>> UpdateStep(string stepId, int? points, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// The stepId is ignored, and no timer is touched. The caller gets the fixed snapshot.
    /// </summary>
    public async Task<Result<UserData>> RestartStepTimer(string stepId, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// Neither isAction nor the reflections are read or stored. A later GetUserData will not show
    /// them.
    /// </summary>
    public async Task<Result<UserData>> SumbitReflections(bool isAction, UserReflection[] userReflections, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// The note is discarded. The returned data comes only from the resource.
    /// </summary>
    public async Task<Result<UserData>> SumbitNote(UserNote note, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// The answered questions are not inspected. The same snapshot comes back whatever is passed.
    /// </summary>
    public async Task<Result<UserData>> SubmitOnboardingAnswers(IQuestion[] answeredQuestions, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// The strength ids are not stored. The result is the fixed snapshot.
    /// </summary>
    public async Task<Result<UserData>> SubmitStrengths(string[] strengthIds, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// Always reports success after the delay, with no email sent and no check that the address
    /// exists.
    /// </summary>
    public async Task<bool> RequestForgotPasswordEmail(string email, CancellationToken cancellationToken)
    {
        await Task.Delay(2000);

        return true;
    }

    /// <summary>
    /// The new username, email and password are not written to Settings. A later LoadUserAsync
    /// still uses the old stored key.
    /// </summary>
    public async Task<Result<UserData>> UpdateUserDetails(string username, string email, string password, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// The ids are ignored. The snapshot still contains whatever the resource holds.
    /// </summary>
    public async Task<Result<UserData>> DeleteActionReflection(string[] ids, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// Nothing is removed. The returned data is the unchanged resource.
    /// </summary>
    public async Task<Result<UserData>> DeleteNote(string id, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    public async Task<string> GetHashForString(string str, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-hashing password...");
        await Task.Delay(2000);

        // Returns a single space for every input, so equal and different strings both get the same
        // value.
        return " ";
    }

    /// <summary>
    /// The device details are not stored anywhere. The result is the fixed snapshot.
    /// </summary>
    public async Task<Result<UserData>> UpsertDeviceToken(string deviceID, string platform, string deviceTokenString, CancellationToken cancellationToken)
    {
        Log.Debug("Mock-loading user data...");
        await Task.Delay(2000);

        string str = "";
        Assembly assembly = Assembly.GetExecutingAssembly();
        const string resourceName = "Pelnetix.Models.MockUserData.json";
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        using (StreamReader reader = new StreamReader(stream))
        {
            str = reader.ReadToEnd();
        }
        JsonDocument doc = JsonDocument.Parse(str);

        return new Result<UserData>(new UserData((ILogger<CoreLog>)this.Log, doc.RootElement));
    }

    /// <summary>
    /// Like RequestForgotPasswordEmail, it reports success without doing anything.
    /// </summary>
    public async Task<bool> ResendEmailValidation(string email, CancellationToken cancellationToken)
    {
        await Task.Delay(2000);

        return true;
    }

    public async Task<string> RedeemCode(string code, CancellationToken cancellationToken)
    {
        await Task.Delay(2000);
        // The delay runs first, so the NotSupportedException surfaces through the task only after
        // two seconds.
        throw new NotSupportedException();
    }

    public async Task<string> VerifyCode(string code, CancellationToken cancellationToken)
    {
        await Task.Delay(2000);
        throw new NotSupportedException();
    }

    public async Task TransactionHealthCheck()
    {
        // Uses a shorter 250 ms wait. The extra await on a completed task adds nothing.
        await Task.Delay(250);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Completes after the delay with no result. The receipt and transaction values are never
    /// examined.
    /// </summary>
    public async Task SubmitAppleTransaction(string productID, string transactionID, string receiptData)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    public async Task SubmitAppleSubscription(string productID, string transactionID, string receiptData)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    /// <summary>
    /// The levelID is ignored, so no level state changes.
    /// </summary>
    public async Task SubmitAppleLevelUnlock(string productID, string transactionID, string receiptData, string levelID)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    /// <summary>
    /// The questID is ignored, so no quest state changes.
    /// </summary>
    public async Task SubmitAppleQuestUnlock(string productID, string transactionID, string receiptData, string questID)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    /// <summary>
    /// The purchase token and order id are not checked. The call only waits.
    /// </summary>
    public async Task SubmitGoogleTransaction(string productID, string purchaseToken, string orderID)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Completes after the delay with no effect.
    /// </summary>
    public async Task SubmitGoogleSubscription(string productID, string purchaseToken, string orderID)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Same no-op as the Apple level unlock.
    /// </summary>
    public async Task SubmitGoogleLevelUnlock(string productID, string purchaseToken, string orderID, string levelID)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Same no-op as the Apple quest unlock.
    /// </summary>
    public async Task SubmitGoogleQuestUnlock(string productID, string purchaseToken, string orderID, string questID)
    {
        await Task.Delay(2000);
        await Task.CompletedTask;
    }
}
