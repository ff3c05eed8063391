/*
 * Base contract for platform sign-in services. Implementations report changes in sign-in state by
 * calling RaiseAuthenticationChanged, which fires the AuthenticationChanged event.
 */
namespace Leaderboards
{
    using System;

    public abstract class ILeaderboard : IDisposable 
    {
        public abstract bool IsAuthenticated { get; }

        public abstract bool LoginIsBeingPresented { get; }

        /// <summary>
        /// Starts with an empty handler, so raising it never hits a null delegate.
        /// </summary>
        public event Action AuthenticationChanged = () => { };

        public abstract string LocalPlayerId { get; }

        public abstract string LocalPlayerAlias { get; }

        public abstract void Dispose();

        public abstract void AuthenticateWithoutUI();

        public abstract void AuthenticateWithUI(Action onCompleted);

        public abstract void Logout();

        protected void RaiseAuthenticationChanged()
        {
            this.AuthenticationChanged();
        }
    }
}
