/*
 * Signs users up, in and out, and is told when account details change. Sign-up and sign-in yield
 * Result<UserData>.
 */
using Pelnetix.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Pelnetix.Services
{
    public interface IAuthManager
    {
        Task<Result<UserData>> SignUp(SignUp signUp, bool simulation, CancellationToken cancellationToken);
        Task<Result<UserData>> SignIn(string email, string password, CancellationToken cancellationToken);
        Task SignOut();
        void UserDetailsUpdated();
    }
}
