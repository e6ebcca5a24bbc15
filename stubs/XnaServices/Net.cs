// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net: the Xbox LIVE and System Link network
// session. Sessions live in this process: each NetworkSession object is one peer's view of a
// shared session, and packets are handed from view to view in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Each NetworkSession is one peer's view with its own gamer objects. The state that all peers
    /// share (slots, host, ready flags, session state and properties) lives in one SharedSession,
    /// and SharedSession.Open lists the sessions that Find can return. Joining, leaving, starting
    /// and ending change that shared state at once but only queue each view's events. A view raises
    /// them, and adds joined gamers to AllGamers and RemoteGamers, in its own Update, as XNA raises
    /// session events from Update. Packets go straight into the inbox of each other slot's local
    /// gamer, in the view that owns that slot.
    /// </summary>
    public enum NetworkSessionType { SystemLink, PlayerMatch }

    public enum NetworkSessionState { Lobby, Playing, Ended }

    /// <summary>
    /// XNA's SendDataOptions also has None, Reliable, InOrder and Chat; here only ReliableInOrder
    /// exists, and SendData does not read it, since packets handed over in memory always arrive
    /// whole and in order.
    /// </summary>
    public enum SendDataOptions { ReliableInOrder }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    /// <summary>
    /// Nullable integer slots by index, shared by every view of a session.
    /// </summary>
    public class NetworkSessionProperties
    {
        private readonly int?[] slots = new int?[8];

        public int? this[int index]
        {
            get { return slots[index]; }
            set { slots[index] = value; }
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null)
                return true;
            for (int i = 0; i < slots.Length; i++)
            {
                if (search[i].HasValue && search[i] != slots[i])
                    return false;
            }
            return true;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    /// <summary>
    /// One gamer of a session as one view sees it; each view has its own object and Tag.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal readonly GamerSlot slot;
        internal readonly NetworkSession view;

        internal NetworkGamer(GamerSlot slot, NetworkSession view)
        {
            this.slot = slot;
            this.view = view;
            Gamertag = slot.Gamertag;
        }

        public bool IsLocal
        {
            get { return slot.Owner == view; }
        }

        public bool IsHost
        {
            get { return slot == slot.Session.HostSlot; }
        }

        /// <summary>
        /// Set by the gamer's own machine and seen by every view.
        /// </summary>
        public bool IsReady
        {
            get { return slot.IsReady; }
            set { slot.IsReady = value; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(GamerSlot slot, NetworkSession view)
            : base(slot, view)
        {
        }

        public bool IsDataAvailable
        {
            get { return inbox.Count > 0; }
        }

        /// <summary>
        /// Delivers a copy to every other gamer of the session, in all views, and empties the
        /// writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.TakeData();
            foreach (GamerSlot other in slot.Session.Slots)
            {
                if (other == slot)
                    continue;
                LocalNetworkGamer receiver = (LocalNetworkGamer)other.Owner.GamerFor(other);
                receiver.inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(other.Owner.GamerFor(slot), packet));
            }
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = inbox.Dequeue();
            sender = packet.Key;
            data.Load(packet.Value);
            return packet.Value.Length;
        }

        /// <summary>
        /// There is no voice here.
        /// </summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }
    }

    /// <summary>
    /// A gamer's place in a shared session: the state that every view sees alike.
    /// </summary>
    internal class GamerSlot
    {
        public SharedSession Session;
        public NetworkSession Owner;
        public string Gamertag;
        public bool IsReady;
    }

    internal class SharedSession
    {
        public static readonly List<SharedSession> Open = new List<SharedSession>();

        public NetworkSessionType Type;
        public int MaxGamers;
        public NetworkSessionProperties Properties;
        public NetworkSessionState State = NetworkSessionState.Lobby;
        public bool AllowHostMigration;
        public bool AllowJoinInProgress;
        public GamerSlot HostSlot;
        public readonly List<GamerSlot> Slots = new List<GamerSlot>();
        public readonly List<NetworkSession> Views = new List<NetworkSession>();
    }

    public class QualityOfService
    {
        /// <summary>
        /// Peers share this process, so a round trip takes no time.
        /// </summary>
        public TimeSpan AverageRoundtripTime
        {
            get { return TimeSpan.Zero; }
        }
    }

    public class AvailableNetworkSession
    {
        internal SharedSession session;
        internal List<SignedInGamer> localGamers;

        public string HostGamertag
        {
            get { return session.HostSlot.Gamertag; }
        }

        public int CurrentGamerCount
        {
            get { return session.Slots.Count; }
        }

        public NetworkSessionProperties SessionProperties
        {
            get { return session.Properties; }
        }

        public QualityOfService QualityOfService
        {
            get { return new QualityOfService(); }
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }

        public void Dispose()
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs { }

    public class GameEndedEventArgs : EventArgs { }

    public class NetworkSessionEndedEventArgs : EventArgs { }

    public class InviteAcceptedEventArgs : EventArgs { }

    /// <summary>
    /// One peer's view of a session held in this process.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        private readonly SharedSession shared;
        private readonly Dictionary<GamerSlot, NetworkGamer> gamers = new Dictionary<GamerSlot, NetworkGamer>();
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly Queue<Action> pendingEvents = new Queue<Action>();

        /// <summary>
        /// There are no LIVE invites here, so this is never raised.
        /// </summary>
#pragma warning disable 0067
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
#pragma warning restore 0067

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        private NetworkSession(SharedSession shared, IEnumerable<SignedInGamer> gamers)
        {
            this.shared = shared;
            shared.Views.Add(this);
            foreach (GamerSlot slot in shared.Slots)
                AddGamerView(slot);
            foreach (SignedInGamer gamer in gamers)
                AddLocalGamer(gamer);
        }

        /// <summary>
        /// privateGamerSlots is not read, so no slots are kept for invited gamers as XNA would, and
        /// maxGamers is checked only by Find and Join. The first local gamer's slot becomes host;
        /// with no local gamers there is no host, and IsHost is false in every view.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            SharedSession shared = new SharedSession();
            shared.Type = sessionType;
            shared.MaxGamers = maxGamers;
            shared.Properties = sessionProperties ?? new NetworkSessionProperties();
            NetworkSession session = new NetworkSession(shared, localGamers);
            shared.HostSlot = shared.Slots.FirstOrDefault();
            SharedSession.Open.Add(shared);
            return session;
        }

        /// <summary>
        /// The open sessions of that type in this process with room for the given gamers and
        /// whose properties equal every search property that is set.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<SignedInGamer> gamers = localGamers.ToList();
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SharedSession shared in SharedSession.Open)
            {
                if (shared.Type == sessionType && shared.Slots.Count + gamers.Count <= shared.MaxGamers
                    && shared.Properties.Matches(searchProperties))
                    found.Add(new AvailableNetworkSession { session = shared, localGamers = gamers });
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            SharedSession shared = availableSession.session;
            // Failed joins throw InvalidOperationException here, where XNA throws
            // NetworkSessionJoinException with a join error.
            if (!SharedSession.Open.Contains(shared))
                throw new InvalidOperationException("The session has ended.");
            if (shared.Slots.Count + availableSession.localGamers.Count > shared.MaxGamers)
                throw new InvalidOperationException("The session is full.");
            if (shared.State == NetworkSessionState.Playing && !shared.AllowJoinInProgress)
                throw new InvalidOperationException("The session does not allow joining in progress.");
            return new NetworkSession(shared, availableSession.localGamers);
        }

        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new InvalidOperationException("There are no Xbox LIVE invites here.");
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return new GamerCollection<NetworkGamer>(allGamers); }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return new GamerCollection<LocalNetworkGamer>(localGamers); }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return new GamerCollection<NetworkGamer>(remoteGamers); }
        }

        public NetworkSessionType SessionType
        {
            get { return shared.Type; }
        }

        public NetworkSessionState SessionState
        {
            get { return shared.State; }
        }

        public NetworkSessionProperties SessionProperties
        {
            get { return shared.Properties; }
        }

        public bool IsHost
        {
            get { return shared.HostSlot != null && shared.HostSlot.Owner == this; }
        }

        public bool IsEveryoneReady
        {
            get { return shared.Slots.Count > 0 && shared.Slots.All(s => s.IsReady); }
        }

        /// <summary>
        /// Only stored: Dispose ends the session for every view whenever the host's view leaves,
        /// whatever this holds, where XNA with migration allowed would choose a new host.
        /// </summary>
        public bool AllowHostMigration
        {
            get { return shared.AllowHostMigration; }
            set { shared.AllowHostMigration = value; }
        }

        public bool AllowJoinInProgress
        {
            get { return shared.AllowJoinInProgress; }
            set { shared.AllowJoinInProgress = value; }
        }

        public void AddLocalGamer(SignedInGamer gamer)
        {
            GamerSlot slot = new GamerSlot { Session = shared, Owner = this, Gamertag = gamer.Gamertag };
            shared.Slots.Add(slot);
            foreach (NetworkSession view in shared.Views)
                view.AddGamerView(slot);
        }

        /// <summary>
        /// No host check: any view may start, where XNA lets only the host call StartGame. The
        /// state changes for all views at once, while GameStarted waits for each view's Update.
        /// </summary>
        public void StartGame()
        {
            shared.State = NetworkSessionState.Playing;
            foreach (NetworkSession view in shared.Views)
                view.Queue(() => { if (view.GameStarted != null) view.GameStarted(view, new GameStartedEventArgs()); });
        }

        /// <summary>
        /// Back to the lobby; every gamer's ready state is cleared.
        /// </summary>
        public void EndGame()
        {
            shared.State = NetworkSessionState.Lobby;
            foreach (GamerSlot slot in shared.Slots)
                slot.IsReady = false;
            foreach (NetworkSession view in shared.Views)
                view.Queue(() => { if (view.GameEnded != null) view.GameEnded(view, new GameEndedEventArgs()); });
        }

        /// <summary>
        /// Raises the events queued since the last call.
        /// </summary>
        public void Update()
        {
            while (pendingEvents.Count > 0)
                pendingEvents.Dequeue()();
        }

        /// <summary>
        /// This view leaves; when the host leaves, the session ends for all.
        /// </summary>
        public void Dispose()
        {
            if (!shared.Views.Remove(this))
                return;
            bool hostLeft = shared.HostSlot != null && shared.HostSlot.Owner == this;
            foreach (GamerSlot slot in shared.Slots.Where(s => s.Owner == this).ToList())
            {
                shared.Slots.Remove(slot);
                foreach (NetworkSession view in shared.Views)
                    view.RemoveGamerView(slot);
            }
            if (hostLeft)
            {
                shared.State = NetworkSessionState.Ended;
                SharedSession.Open.Remove(shared);
                foreach (NetworkSession view in shared.Views)
                    view.Queue(() => { if (view.SessionEnded != null) view.SessionEnded(view, new NetworkSessionEndedEventArgs()); });
            }
        }

        internal NetworkGamer GamerFor(GamerSlot slot)
        {
            return gamers[slot];
        }

        /// <summary>
        /// A local gamer is among LocalGamers at once; every gamer joins AllGamers, and a remote
        /// one RemoteGamers, when Update raises its GamerJoined.
        /// </summary>
        private void AddGamerView(GamerSlot slot)
        {
            NetworkGamer gamer;
            if (slot.Owner == this)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(slot, this);
                localGamers.Add(local);
                gamer = local;
            }
            else
                gamer = new NetworkGamer(slot, this);
            gamers.Add(slot, gamer);
            Queue(() =>
            {
                allGamers.Add(gamer);
                if (!gamer.IsLocal)
                    remoteGamers.Add(gamer);
                if (GamerJoined != null)
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
            });
        }

        private void RemoveGamerView(GamerSlot slot)
        {
            NetworkGamer gamer = GamerFor(slot);
            gamers.Remove(slot);
            Queue(() =>
            {
                allGamers.Remove(gamer);
                remoteGamers.Remove(gamer);
                if (GamerLeft != null)
                    GamerLeft(this, new GamerLeftEventArgs(gamer));
            });
        }

        private void Queue(Action raise)
        {
            pendingEvents.Enqueue(raise);
        }
    }
}
