// Stand-in for Unity Gaming Services Core and Authentication (a game's server and sign-in): in memory and
// in-process. Anonymous sign-in gives each profile its own player id; a player's name gets the service's
// '#' suffix.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public class InitializationOptions
    {
        public string EnvironmentName { get; private set; }

        public InitializationOptions SetEnvironmentName(string environmentName)
        {
            EnvironmentName = environmentName;
            return this;
        }
    }

    public static class UnityServices
    {
        static UnityServices() => Host.Resetting += () => State = ServicesInitializationState.Uninitialized;

        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync(InitializationOptions options = null)
        {
            // Options are ignored and the state jumps straight to Initialized, never reporting
            // Initializing as the real service does while it starts.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }

    public class RequestFailedException : Exception
    {
        public int ErrorCode { get; }
        public RequestFailedException(int errorCode, string message) : base(message) => ErrorCode = errorCode;
    }
}

namespace Unity.Services.Authentication
{
    using Unity.Services.Core;

    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        string PlayerName { get; }
        event Action SignedIn;
        Task SignInAnonymouslyAsync();
        Task<string> UpdatePlayerNameAsync(string playerName);
        void SignOut();
        void SwitchProfile(string profile);
    }

    public class AuthenticationService : IAuthenticationService
    {
        private static AuthenticationService _instance = new();
        static AuthenticationService() => Host.Resetting += () => _instance = new AuthenticationService();

        public static IAuthenticationService Instance => _instance;

        private readonly Dictionary<string, string> _playerOfProfile = new();
        private readonly Dictionary<string, string> _nameOfPlayer = new();
        private string _profile = "default";

        public bool IsSignedIn => PlayerId != null;
        public string PlayerId { get; private set; }
        public string PlayerName => PlayerId != null && _nameOfPlayer.TryGetValue(PlayerId, out var n) ? n : null;
        public event Action SignedIn;

        public Task SignInAnonymouslyAsync()
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
                throw new ServicesInitializationException("Unity Services are not initialized.");
            // Signing in again while signed in just raises SignedIn once more here, where the real
            // service throws because the player is already signed in.
            if (!_playerOfProfile.TryGetValue(_profile, out var id))
                _playerOfProfile[_profile] = id = Guid.NewGuid().ToString("N").Substring(0, 28);
            PlayerId = id;
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }

        public Task<string> UpdatePlayerNameAsync(string playerName)
        {
            if (!IsSignedIn) throw new RequestFailedException(401, "Player is not signed in.");
            var name = playerName.Replace(" ", "") + "#" + new System.Random().Next(1000, 10000);
            _nameOfPlayer[PlayerId] = name;
            return Task.FromResult(name);
        }

        public void SignOut() => PlayerId = null;

        /// <summary>Each profile signs in as its own anonymous player.</summary>
        public void SwitchProfile(string profile)
        {
            if (IsSignedIn) throw new RequestFailedException(0, "Sign out before switching profile.");
            _profile = profile;
        }
    }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message) { }
    }
}
