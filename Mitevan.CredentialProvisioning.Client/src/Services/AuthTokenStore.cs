/*
 * Holds the current bearer token in memory behind a lock. It starts empty, and ClearToken returns
 * it to empty, which ApiFactory treats as not expired and returns without a refresh.
 */
using Mitevan.CredentialProvisioning.API;

namespace Mitevan.CredentialProvisioning.Client.Services
{
    public class AuthTokenStore : IAuthTokenStore
    {
        private readonly object _lock = new object();
        private string _token = string.Empty;

        public Task<string?> GetToken()
        {
            lock (_lock)
            {
                return Task.FromResult(_token)!;
            }
        }

        public void SetToken(string token)
        {
            lock (_lock)
            {
                _token = token;
            }
        }

        public void ClearToken()
        {
            lock (_lock)
            {
                _token = string.Empty;
            }
        }
    }
}
