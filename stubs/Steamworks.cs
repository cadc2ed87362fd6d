// A plain stand-in for Steamworks.NET, written for this project; it is not that library and
// shares no code with it. It is an in-process Steam with one logged-in local user: lobbies, lobby
// and member data, string filters and lobby lists. Callbacks and call results are queued and
// delivered when SteamAPI.RunCallbacks runs. Other users are added and spoken for through
// SteamStandIn (tests, or a run that plays several people).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public bool IsValid() => m_SteamID != 0;
        public override string ToString() => m_SteamID.ToString(CultureInfo.InvariantCulture);
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    /// <summary>The handle of an asynchronous call; its result goes to a CallResult set on it.</summary>
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong handle)
        {
            m_SteamAPICall = handle;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    public enum ELobbyComparison
    {
        k_ELobbyComparisonEqual = 0,
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseNotAllowed = 3,
        k_EChatRoomEnterResponseFull = 4,
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    /// <summary>A handler for every queued callback of type T, until Unregister.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            if (func == null) { throw new ArgumentNullException(nameof(func)); }
            var callback = new Callback<T> { m_Func = func };
            SteamStandIn.AddHandler(typeof(T), callback);
            return callback;
        }

        public void Unregister() => SteamStandIn.RemoveHandler(typeof(T), this);

        internal void Dispatch(T param) => m_Func(param);
    }

    /// <summary>Receives the result of the one call it was last Set on (a new Set replaces it).</summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall;

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T> { m_Func = func };

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            m_Func = func ?? m_Func;
            SteamStandIn.Await(m_hAPICall, hAPICall, this);
            m_hAPICall = hAPICall;
        }

        internal void Complete(T param)
        {
            m_hAPICall = default(SteamAPICall_t);
            m_Func?.Invoke(param, false);
        }
    }

    public static class SteamAPI
    {
        public static bool Init() => true;

        /// <summary>Delivers what was queued before this call; what handlers queue waits for the next one.</summary>
        public static void RunCallbacks() => SteamStandIn.RunCallbacks();
    }

    public static class SteamUser
    {
        public static bool BLoggedOn() => true;
        public static CSteamID GetSteamID() => new CSteamID(SteamStandIn.LocalUserId);
    }

    public static class SteamFriends
    {
        /// <summary>Raised (at once, not queued) with the dialog name the game asked the overlay for.</summary>
        public static event Action<string> OverlayActivated;

        public static string GetPersonaName() => SteamStandIn.LocalPersonaName;
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => SteamStandIn.NameOf(steamIDFriend.m_SteamID);
        public static void ActivateGameOverlay(string pchDialog) => OverlayActivated?.Invoke(pchDialog);
    }

    public static class SteamMatchmaking
    {
        private static ulong Local => SteamStandIn.LocalUserId;

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamAPICall_t call = SteamStandIn.NewCall();
            if (cMaxMembers < 1)
            {
                SteamStandIn.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultFail }, call);
                return call;
            }
            StandInLobby lobby = SteamStandIn.NewLobby(Local, eLobbyType, cMaxMembers);
            SteamStandIn.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id }, call);
            SteamStandIn.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.Id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return call;
        }

        /// <summary>LobbyEnter_t, with success when the lobby exists, is joinable and has room, else the reason.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamAPICall_t call = SteamStandIn.NewCall();
            StandInLobby lobby = SteamStandIn.Find(steamIDLobby);
            EChatRoomEnterResponse response = SteamStandIn.Join(lobby, Local) ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
                : lobby == null ? EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist
                : lobby.Joinable ? EChatRoomEnterResponse.k_EChatRoomEnterResponseFull : EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
            SteamStandIn.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response }, call);
            return call;
        }

        public static void LeaveLobby(CSteamID steamIDLobby) => SteamStandIn.Leave(SteamStandIn.Find(steamIDLobby), Local);

        public static int GetNumLobbyMembers(CSteamID steamIDLobby) => SteamStandIn.Find(steamIDLobby)?.Members.Count ?? 0;

        /// <summary>Members and their data are known only inside the lobby: nil and "" for one the local user is not in.</summary>
        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            StandInLobby lobby = SteamStandIn.Find(steamIDLobby);
            bool inRange = lobby != null && lobby.Has(Local) && iMember >= 0 && iMember < lobby.Members.Count;
            return new CSteamID(inRange ? lobby.Members[iMember] : 0);
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => new CSteamID(SteamStandIn.Find(steamIDLobby)?.Owner ?? 0);

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            StandInLobby lobby = SteamStandIn.Find(steamIDLobby);
            return lobby == null ? "" : StandInLobby.Read(lobby.Data, pchKey);
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
        {
            StandInLobby lobby = SteamStandIn.Find(steamIDLobby);
            Dictionary<string, string> data = null;
            bool member = lobby != null && lobby.Has(Local) && lobby.MemberData.TryGetValue(steamIDUser.m_SteamID, out data);
            return member ? StandInLobby.Read(data, pchKey) : "";
        }

        /// <summary>Any member may set lobby data (not only the owner); false when not a member.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            return SteamStandIn.SetData(SteamStandIn.Find(steamIDLobby), Local, pchKey, pchValue, false);
        }

        /// <summary>Sets the local user's own data in that lobby; ignored when not a member.</summary>
        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamStandIn.SetData(SteamStandIn.Find(steamIDLobby), Local, pchKey, pchValue, true);
        }

        /// <summary>Only the owner may change it.</summary>
        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            StandInLobby lobby = SteamStandIn.Find(steamIDLobby);
            if (lobby == null || lobby.Owner != Local) { return false; }
            lobby.Joinable = bLobbyJoinable;
            return true;
        }

        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
        {
            SteamStandIn.Filters.Add((pchKeyToMatch ?? "", pchValueToMatch ?? "", eComparisonType));
        }

        /// <summary>Lists joinable public lobbies matching the filters added since the last request.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            List<ulong> matches = SteamStandIn.Lobbies
                .Where(l => l.Joinable && l.Type == ELobbyType.k_ELobbyTypePublic && Matches(l))
                .Select(l => l.Id).ToList();
            SteamStandIn.Filters.Clear();
            SteamAPICall_t call = SteamStandIn.NewCall();
            SteamStandIn.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)matches.Count }, call, true,
                () => SteamStandIn.LastMatches = matches);
            return call;
        }

        /// <summary>The i-th lobby of the last delivered list; invalid when out of range.</summary>
        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            List<ulong> list = SteamStandIn.LastMatches;
            return new CSteamID(iLobby >= 0 && iLobby < list.Count ? list[iLobby] : 0);
        }

        private static bool Matches(StandInLobby lobby) => SteamStandIn.Filters.All(f =>
            (StandInLobby.Read(lobby.Data, f.Key) == f.Value) == (f.Comparison == ELobbyComparison.k_ELobbyComparisonEqual));
    }

    internal sealed class StandInLobby
    {
        public ulong Id, Owner;
        public ELobbyType Type;
        public int MaxMembers;
        public bool Joinable = true;
        public readonly List<ulong> Members = new List<ulong>();
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>(StringComparer.Ordinal);
        public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();

        public bool Has(ulong user) => Members.Contains(user);

        public static string Read(Dictionary<string, string> data, string key) =>
            key != null && data.TryGetValue(key, out string value) ? value : "";
    }

    /// <summary>
    /// The Steam side that tests and the host drive: other users, their lobbies and what they say.
    /// Only the local user's code runs here, so the local user gets a callback only for lobbies it is in.
    /// </summary>
    public static class SteamStandIn
    {
        public const ulong LocalUserId = 76561198000000001;
        private const ulong FirstLobbyId = 109775240000000001;

        private static readonly Dictionary<ulong, string> s_Names = new Dictionary<ulong, string>();
        private static readonly SortedDictionary<ulong, StandInLobby> s_Lobbies = new SortedDictionary<ulong, StandInLobby>();
        private static readonly Dictionary<Type, List<object>> s_Handlers = new Dictionary<Type, List<object>>();
        private static readonly Dictionary<ulong, object> s_Pending = new Dictionary<ulong, object>();
        private static List<Action> s_Queue = new List<Action>();
        private static ulong s_NextUser, s_NextLobby, s_NextCall;
        private static int s_Generation;

        internal static readonly List<(string Key, string Value, ELobbyComparison Comparison)> Filters =
            new List<(string Key, string Value, ELobbyComparison Comparison)>();
        internal static List<ulong> LastMatches = new List<ulong>();

        static SteamStandIn() => Reset();

        /// <summary>Forgets users, lobbies, handlers, pending calls and queued callbacks; ids start over.</summary>
        public static void Reset()
        {
            s_Generation++;
            s_Names.Clear();
            s_Names[LocalUserId] = "Player";
            s_Lobbies.Clear();
            s_Handlers.Clear();
            s_Pending.Clear();
            s_Queue = new List<Action>();
            Filters.Clear();
            LastMatches = new List<ulong>();
            s_NextUser = LocalUserId + 1;
            s_NextLobby = FirstLobbyId;
            s_NextCall = 1;
        }

        public static string LocalPersonaName
        {
            get => s_Names[LocalUserId];
            set => s_Names[LocalUserId] = value ?? "";
        }

        public static CSteamID AddUser(string personaName)
        {
            ulong id = s_NextUser++;
            s_Names[id] = personaName ?? "";
            return new CSteamID(id);
        }

        /// <summary>Another user hosts a lobby (joinable, owner is its only member); nothing reaches the local user.</summary>
        public static CSteamID CreateLobbyAs(CSteamID owner, ELobbyType type, int maxMembers)
        {
            if (maxMembers < 1) { throw new ArgumentOutOfRangeException(nameof(maxMembers)); }
            return new CSteamID(NewLobby(Known(owner), type, maxMembers).Id);
        }

        /// <summary>Joins if the lobby exists, is joinable and has room; otherwise nothing happens.</summary>
        public static void JoinAs(CSteamID user, CSteamID lobby) => Join(Find(lobby), Known(user));

        public static void LeaveAs(CSteamID user, CSteamID lobby) => Leave(Find(lobby), Known(user));

        /// <summary>Ignored unless the user is a member, as is SetMemberDataAs.</summary>
        public static void SetLobbyDataAs(CSteamID user, CSteamID lobby, string key, string value) =>
            SetData(Find(lobby), Known(user), key, value, false);

        public static void SetMemberDataAs(CSteamID user, CSteamID lobby, string key, string value) =>
            SetData(Find(lobby), Known(user), key, value, true);

        /// <summary>The local user accepts an invite (or a friend's "join game"): queues GameLobbyJoinRequested_t.</summary>
        public static void AcceptInvite(CSteamID lobby)
        {
            Post(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby });
        }

        private static ulong Known(CSteamID user)
        {
            if (!s_Names.ContainsKey(user.m_SteamID))
            {
                throw new ArgumentException("Unknown Steam user " + user + "; add it with SteamStandIn.AddUser.");
            }
            return user.m_SteamID;
        }

        internal static string NameOf(ulong id) => s_Names.TryGetValue(id, out string name) ? name : "";

        internal static IEnumerable<StandInLobby> Lobbies => s_Lobbies.Values;

        internal static StandInLobby Find(CSteamID id) => s_Lobbies.TryGetValue(id.m_SteamID, out StandInLobby lobby) ? lobby : null;

        internal static SteamAPICall_t NewCall() => new SteamAPICall_t(s_NextCall++);

        internal static StandInLobby NewLobby(ulong owner, ELobbyType type, int maxMembers)
        {
            var lobby = new StandInLobby { Id = s_NextLobby++, Type = type, MaxMembers = maxMembers, Owner = owner };
            lobby.Members.Add(owner);
            lobby.MemberData[owner] = new Dictionary<string, string>(StringComparer.Ordinal);
            s_Lobbies[lobby.Id] = lobby;
            return lobby;
        }

        internal static bool Join(StandInLobby lobby, ulong user)
        {
            if (lobby == null || !lobby.Joinable || lobby.Members.Count >= lobby.MaxMembers)
            {
                return lobby != null && lobby.Has(user);
            }
            if (!lobby.Has(user))
            {
                lobby.Members.Add(user);
                lobby.MemberData[user] = new Dictionary<string, string>(StringComparer.Ordinal);
                TellLocalChat(lobby, user);
            }
            return true;
        }

        /// <summary>The user leaves; ownership passes to the earliest remaining member; an empty lobby goes.</summary>
        internal static void Leave(StandInLobby lobby, ulong user)
        {
            if (lobby == null || !lobby.Members.Remove(user)) { return; }
            lobby.MemberData.Remove(user);
            if (lobby.Members.Count == 0)
            {
                s_Lobbies.Remove(lobby.Id);
                return;
            }
            if (lobby.Owner == user)
            {
                lobby.Owner = lobby.Members[0];
            }
            TellLocalChat(lobby, user);
        }

        internal static bool SetData(StandInLobby lobby, ulong user, string key, string value, bool memberData)
        {
            if (lobby == null || key == null || !lobby.Has(user)) { return false; }
            (memberData ? lobby.MemberData[user] : lobby.Data)[key] = value ?? "";
            if (lobby.Has(LocalUserId))
            {
                Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.Id });
            }
            return true;
        }

        // The one who joins or leaves hears nothing: only the other members are told.
        private static void TellLocalChat(StandInLobby lobby, ulong user)
        {
            if (user != LocalUserId && lobby.Has(LocalUserId))
            {
                Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby.Id });
            }
        }

        internal static void AddHandler(Type type, object handler)
        {
            if (!s_Handlers.TryGetValue(type, out List<object> list))
            {
                s_Handlers[type] = list = new List<object>();
            }
            list.Add(handler);
        }

        internal static void RemoveHandler(Type type, object handler)
        {
            s_Handlers.GetValueOrDefault(type)?.Remove(handler);
        }

        internal static void Await(SteamAPICall_t previous, SteamAPICall_t call, object callResult)
        {
            if (s_Pending.TryGetValue(previous.m_SteamAPICall, out object owner) && owner == callResult)
            {
                s_Pending.Remove(previous.m_SteamAPICall);
            }
            if (call.m_SteamAPICall != 0)
            {
                s_Pending[call.m_SteamAPICall] = callResult;
            }
        }

        /// <summary>Queues a payload for the Callback&lt;T&gt; handlers (if broadcast) and the CallResult set on call.</summary>
        internal static void Post<T>(T payload, SteamAPICall_t call = default(SteamAPICall_t), bool broadcast = true,
            Action beforeDelivery = null) where T : struct
        {
            s_Queue.Add(() =>
            {
                beforeDelivery?.Invoke();
                object[] handlers = broadcast ? s_Handlers.GetValueOrDefault(typeof(T))?.ToArray() : null;
                foreach (object handler in handlers ?? Array.Empty<object>())
                {
                    // A handler unregistered by an earlier one in this delivery is skipped.
                    if (s_Handlers.GetValueOrDefault(typeof(T))?.Contains(handler) == true)
                    {
                        ((Callback<T>)handler).Dispatch(payload);
                    }
                }
                if (s_Pending.TryGetValue(call.m_SteamAPICall, out object pending) && pending is CallResult<T> result)
                {
                    s_Pending.Remove(call.m_SteamAPICall);
                    result.Complete(payload);
                }
            });
        }

        internal static void RunCallbacks()
        {
            List<Action> batch = s_Queue;
            s_Queue = new List<Action>();
            int generation = s_Generation;
            int next = 0;
            try
            {
                while (next < batch.Count && generation == s_Generation)
                {
                    batch[next++]();
                }
            }
            finally
            {
                // If a handler threw, the rest of this batch stays first in line for the next run.
                if (generation == s_Generation && next < batch.Count)
                {
                    s_Queue.InsertRange(0, batch.GetRange(next, batch.Count - next));
                }
            }
        }
    }
}
