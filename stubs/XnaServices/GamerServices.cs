// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices: Xbox LIVE sign-in, profiles and
// the Guide. There is no LIVE and no Guide pane here: sign-in is immediate and local, sign-out is
// a test's own call, the marketplace never sells (the game stays in trial), and message boxes
// print to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { Alert }

    /// <summary>
    /// The component a game adds so that the gamer services run; nothing here needs pumping.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// A stand-in profile has no gamer picture.
    /// </summary>
    public class GamerProfile
    {
        public Stream GetGamerPicture()
        {
            throw new InvalidOperationException("Stand-in profiles have no gamer picture.");
        }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        /// <summary>
        /// The profiles signed in on this machine, indexed by pad.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
        public object Tag { get; set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    /// <summary>
    /// Every stand-in profile has a LIVE membership and may buy; online sessions also need the
    /// full game, so a trial stays off LIVE.
    /// </summary>
    public class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return !Guide.IsTrialMode; }
        }

        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex index, bool isGuest)
        {
            PlayerIndex = index;
            IsGuest = isGuest;
            Gamertag = "Player" + ((int)index + 1);
            IsSignedInToLive = true;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsGuest { get; private set; }
        public bool IsSignedInToLive { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }

        internal static void RaiseSignedOut()
        {
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs());
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Signed-in profiles by pad; the indexer gives null for a pad with none.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly SignedInGamer[] byPad = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return byPad[(int)index]; }
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (SignedInGamer gamer in this)
                    count++;
                return count;
            }
        }

        internal SignedInGamer SignInNext(bool isGuest)
        {
            for (int i = 0; i < byPad.Length; i++)
            {
                if (byPad[i] == null)
                {
                    byPad[i] = new SignedInGamer((PlayerIndex)i, isGuest);
                    return byPad[i];
                }
            }
            return null;
        }

        internal void SignOut(PlayerIndex index)
        {
            byPad[(int)index] = null;
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in byPad)
            {
                if (gamer != null)
                    yield return gamer;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The system Guide. Nothing here takes the screen, so IsVisible stays false.
    /// </summary>
    public static class Guide
    {
        private static bool simulateTrialMode = true;

        /// <summary>
        /// The marketplace stand-in never sells, so the game is in trial unless a test turns the
        /// simulation off.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        public static bool IsTrialMode
        {
            get { return simulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// No sign-in pane: signs a profile in at once on the lowest free pad. With onlineOnly set
        /// while another profile is signed in, the new profile is a guest.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            bool isGuest = onlineOnly && Gamer.SignedInGamers.Count > 0;
            SignedInGamer gamer = Gamer.SignedInGamers.SignInNext(isGuest);
            if (gamer != null)
                SignedInGamer.RaiseSignedIn(gamer);
        }

        /// <summary>
        /// Stands for a profile signed out in the Guide's pane, which only a test does here.
        /// </summary>
        public static void SimulateSignOut(PlayerIndex player)
        {
            Gamer.SignedInGamers.SignOut(player);
            SignedInGamer.RaiseSignedOut();
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: nothing can be bought here; the game stays in trial mode.");
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            Console.WriteLine("Game invites need Xbox LIVE, which is not available here.");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return new CompletedAsyncResult(state, (int?)focusButton, callback);
        }
    }
}
