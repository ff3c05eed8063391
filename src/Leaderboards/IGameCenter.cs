/*
 * Extends the leaderboard contract with Game Center members: a display name, a flag for whether a
 * login view exists, and an identity verification request. The request returns nothing; its result
 * arrives through an event. Subclasses call the protected raiser to deliver success, public key
 * URL, base64 signature and salt, and timestamp.
 */
namespace Leaderboards
{
    public abstract class IGameCenter : ILeaderboard
    {
        public abstract string LocalPlayerDisplayName { get; }

        public abstract bool HasLoginView { get; }

        public abstract void GenerateIdentityVerificationSignature();

        public delegate void IdentityVerificationSignatureGeneratedCallbackIos(
            bool success,
            string publicKeyUrl,
            string signatureBase64,
            string saltBase64,
            ulong timestamp);

        /// <summary>
        /// The empty default handler lets the event be raised with no subscribers.
        /// </summary>
        public event IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos
            = (success, publicKeyUrl, signatureBase64, saltBase64, timestamp) => { };

        protected void RaiseIdentityVerificationSignatureGeneratedIos(
            bool success,
            string publicKeyUrl,
            string signatureBase64,
            string saltBase64,
            ulong timestamp)
        {
            this.IdentityVerificationSignatureGeneratedIos(
                success,
                publicKeyUrl,
                signatureBase64,
                saltBase64,
                timestamp);
        }
    }
}
