namespace Leaderboards
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Stub behavior:
    /// - Read the "gc_logged_in.txt" file. If it exists, the player with index written
    /// inside the file will be used as authenticated user.
    /// - To select another player, use the "StubPlayerIndex" field (should be done before
    /// calling the Authenticate___ method)
    /// - To log out, use the "Logout" method or just remove the stub file with the authenticated
    /// player.
    /// 
    /// WARNING: 
    /// - If the active stub player has a different Local Player Id (id which is got from the native
    /// leaderboards API), then you'll have a different set of saved data of the current player
    /// (for example, on-disk or in-cloud achievements which are written in the native API).
    /// 
    /// - This stub uses player indices inside a fake list, do not depend on the 
    /// "LocalPlayerId" field of the stub behavior in the real native API.
    /// </summary>
    public class GameCenterStub : IGameCenter
    {
        private const string FileName = "gc_logged_in.txt";

        private PlayerData currentPlayer;

        private readonly List<PlayerData> players = new List<PlayerData>();

        public override string LocalPlayerId
        {
            get { return this.IsAuthenticated ? this.currentPlayer.LocalPlayerId : String.Empty; }
        }

        public override string LocalPlayerDisplayName
        {
            get { return this.IsAuthenticated ? this.currentPlayer.LocalPlayerDisplayName : String.Empty; }
        }

        public override string LocalPlayerAlias
        {
            get { return this.IsAuthenticated ? this.currentPlayer.LocalPlayerAlias : String.Empty; }
        }

        public override bool HasLoginView
        {
            get
            {
                return false;
            }
        }

        public override bool IsAuthenticated
        {
            get
            {
                return this.currentPlayer != null;
            }
        }

        public override bool LoginIsBeingPresented
        {
            get
            {
                return false;
            }
        }

        public int StubPlayerIndex { get; set; }

        public GameCenterStub()
        {
            this.players.Add(
                new PlayerData(
                    "G:1773980819",
                    "AliasStub1",
                    "DisplayNameStub1",
                    "o/QQde1SwkDaGhZNXYwloxj89lZuLSVYjsFKF0pjii1HrGw9vpzLjOPnz2PlhDZO8no6djU1VO2Wgxwp2l6+ZiKlP7MaTz8aPsL3bupL6Ds6F+aDHA7su4oGAWQMqY4XeD03vj2I1OLF9h/idNFcLORexeVeDOF3d0+h7OgiebbfNRkERxAhsLSKa5UP7Y02tZWDU92b5Bjm0hPX2L37ZChOgevMOBOwCLDBvlVAyDFI9a1GpUm9fSaXF6Se3B7J75gza9oo1bW6NJjDJG7kwqaTfGwuIinToOOn7Xyj3aYwGWHEgl2dJAx26Max/UG7B3Dge6a4E7++yOjrL1RK0A==",
                    "GkQEkw==",
                    1492183705916));
            
            this.players.Add(
                new PlayerData(
                    "G:8338346968",
                    "AliasStub2",
                    "DisplayNameStub2",
                    "Crutm0gdT2t3pr7p1ZvgptCe6dQhfbW0mWg644PRLPXf1VQ1pQ08GCb/LiuhIj6xx8RCkOeFvxQQ0myP5AQb4LxOwEoqr6ZfNtgDTH1cDZF/0UavgDVbGy2IZFJtu/9/YZ2BoL6c+IZzxh3tAQtR4rPj4ZbkoZlNZ5ndpyV/Qj/JVo4a92xFu2tC+uuxxlRZKYgXgb9qbtl8FlGt84Js2dWH9KOoRPdI/f48I97wiULPSeVWDJtRoMlAvPI5r5+/DFSRHJQ1XogUdUp4o/it/+NwZXfIwBwFKavRjF27wUx12Tpo6rK/SbKzlzccKlV97mGkQ4KSjNB+7ayXHEcNUQ==",
                    "Uy4sPg==",
                    1492185244892));
        }

        public override void Dispose()
        {
        }
        
        public override void AuthenticateWithoutUI()
        {
            if (this.IsAuthenticated)
            {
                return;
            }

            var filePath = Path.Combine(Application.persistentDataPath, FileName);
            if (File.Exists(filePath))
            {
                this.StubPlayerIndex = int.Parse(File.ReadAllText(filePath));
                this.currentPlayer = this.players[this.StubPlayerIndex];
                this.RaiseAuthenticationChanged();
            }
        }
        
        public override void AuthenticateWithUI(Action onCompleted)
        {
            this.AuthenticateWithoutUI();

            if (this.IsAuthenticated)
            {
                onCompleted();
                return;
            }

            var filePath = Path.Combine(Application.persistentDataPath, FileName);
            File.WriteAllText(filePath, this.StubPlayerIndex.ToString());
            this.currentPlayer = this.players[this.StubPlayerIndex];
            this.RaiseAuthenticationChanged();
            onCompleted();
        }

        public override void Logout()
        {
            if (this.IsAuthenticated)
            {
                var filePath = Path.Combine(Application.persistentDataPath, FileName);
                File.Delete(filePath);
                this.currentPlayer = null;
                this.RaiseAuthenticationChanged();
            }
        }

        public override void GenerateIdentityVerificationSignature()
        {
            this.RaiseIdentityVerificationSignatureGeneratedIos(
                true,
                "https://static.gc.apple.com/public-key/gc-prod-3.cer",
                this.currentPlayer.Signature,
                this.currentPlayer.Salt,
                this.currentPlayer.Timestamp);
        }
        
        private class PlayerData
        {
            public PlayerData(
                string localPlayerId,
                string localPlayerAlias,
                string localPlayerDisplayName,
                string signature,
                string salt,
                ulong timestamp)
            {
                this.LocalPlayerId = localPlayerId;
                this.LocalPlayerAlias = localPlayerAlias;
                this.LocalPlayerDisplayName = localPlayerDisplayName;
                this.Signature = signature;
                this.Salt = salt;
                this.Timestamp = timestamp;
            }
            
            public string LocalPlayerId { get; set; }

            public string LocalPlayerAlias { get; set; }

            public string LocalPlayerDisplayName { get; set; }

            public string Signature { get; set; }

            public string Salt { get; set; }

            public ulong Timestamp { get; set; }
        }
    }
}
