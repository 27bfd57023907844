// Stand-in for the XNA Game Studio 3.1 framework: gamer services. The local user is signed in
// as one profile on PlayerIndex.One (gamertag from the user name), which is not a LIVE profile.
// The game is unpaid: trial mode is on and only a test's own call of SimulateTrialMode changes
// it; the marketplace refuses the profile. The Guide never shows. The storage device selector
// picks the one local device at once.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }

    public class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex, string gamertag)
        {
            PlayerIndex = playerIndex;
            Gamertag = gamertag;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        internal SignedInGamerCollection()
        {
            Add(new SignedInGamer(PlayerIndex.One, Environment.UserName));
        }

        /// <summary>The gamer signed in on that controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return Find(g => g.PlayerIndex == index); } }
    }

    public static class Guide
    {
        private static bool isTrialMode = true;

        public static bool IsTrialMode { get { return isTrialMode; } }
        public static bool IsVisible { get { return false; } }

        /// <summary>For tests: whether the game runs as a trial.</summary>
        public static bool SimulateTrialMode
        {
            get { return isTrialMode; }
            set { isTrialMode = value; }
        }

        /// <summary>The profile is not a LIVE profile, so it may not buy.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("The profile signed in on " + player + " is not privileged to buy.");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly) { }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            DeviceSelection result = new DeviceSelection(state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            if (!(result is DeviceSelection))
            {
                throw new ArgumentException("Not a storage device selection.", "result");
            }
            return StorageDevice.Local;
        }

        private class DeviceSelection : IAsyncResult
        {
            private readonly object state;
            private readonly ManualResetEvent done = new ManualResetEvent(true);

            public DeviceSelection(object state) { this.state = state; }

            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
