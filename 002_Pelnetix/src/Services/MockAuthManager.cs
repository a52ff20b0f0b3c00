using Pelnetix.Models;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Services;

/// <summary>
/// Sign-up and sign-in pass straight to the API client. With MockAPIClient, this means the
/// credentials end up in settings.
/// </summary>
public class MockAuthManager : IAuthManager
{
    /// <summary>
    /// The logger for the core.
    /// </summary>
    private ILogger Log { get; }

    /// <summary>
    /// The API client used to communicate with Pelnetix's back-end.
    /// </summary>
    private IAPIClient APIClient { get; }

    /// <summary>
    /// An interface to access key-value pairs using the platform preferences mechanic.
    /// </summary>
    private ISettings Settings { get; }

    /// <summary>
    /// Create a mock authentication manager for the core.
    /// </summary>
    public MockAuthManager(ILogger<CoreLog> log, IAPIClient apiClient, ISettings settings)
    {
        this.Log = log;
        this.APIClient = apiClient;
        this.Settings = settings;
    }

    public async Task<Result<UserData>> SignUp(SignUp signUp, bool simulation, CancellationToken cancellationToken)
    {
        return await this.APIClient.ExecuteSignUpAsync(signUp, simulation, cancellationToken);
    }

    public async Task<Result<UserData>> SignIn(string email, string password, CancellationToken cancellationToken)
    {
        return await this.APIClient.LoadUserAsync(email, password, cancellationToken);
    }

    /// <summary>
    /// Sets both values to empty strings rather than removing them. The per-email entry written at
    /// sign-up stays, so the same email can sign in again.
    /// </summary>
    public async Task SignOut()
    {
        this.Settings.Email = "";
        this.Settings.Password = "";

        await Task.CompletedTask;
    }

    public void UserDetailsUpdated()
    {
        //nothing
    }
}
