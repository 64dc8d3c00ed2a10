// Stand-in for Unity Gaming Services (Unity.Services.Core, .Authentication, .Lobbies, .Relay), not those
// services: their server-side state is one small JSON file, so every instance on this machine sees the
// same players, lobbies and join codes. The variable SERVICES_STORE names the file (default:
// services.json in the temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal string Profile = "default";

        public InitializationOptions SetProfile(string profile)
        {
            Profile = profile;
            return this;
        }
    }

    public static class UnityServices
    {
        internal static string Profile;

        public static Task InitializeAsync(InitializationOptions options)
        {
            Profile = options.Profile;
            return Task.CompletedTask;
        }
    }

    // The services' server-side state: read whole, and written whole after each change.
    internal class ServiceStore
    {
        public Dictionary<string, string> PlayerIds { get; set; } = new Dictionary<string, string>();
        public List<Lobby> Lobbies { get; set; } = new List<Lobby>();
        public Dictionary<string, Guid> JoinCodes { get; set; } = new Dictionary<string, Guid>();

        static string FilePath => Environment.GetEnvironmentVariable("SERVICES_STORE") ?? Path.Combine(Path.GetTempPath(), "services.json");

        internal static ServiceStore Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<ServiceStore>(File.ReadAllText(FilePath)) : new ServiceStore();

        internal static T Change<T>(Func<ServiceStore, T> change)
        {
            ServiceStore store = Read();
            T result = change(store);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
            return result;
        }

        internal static string NewId() => Guid.NewGuid().ToString("N").ToUpperInvariant();
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public event Action SignedIn;

        public string PlayerId { get; private set; }

        // Each profile keeps its own anonymous player.
        public Task SignInAnonymouslyAsync()
        {
            string profile = UnityServices.Profile;
            PlayerId = ServiceStore.Change(store => store.PlayerIds.TryGetValue(profile, out string id) ? id : store.PlayerIds[profile] = ServiceStore.NewId());
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int MaxPlayers { get; set; }
        public string HostId { get; set; }
        public List<Player> Players { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
        public DateTime Created { get; set; }
        // Not Unity's model: when the host last sent a heartbeat.
        public DateTime? LastHeartbeat { get; set; }
    }

    public class Player
    {
        public Player(string id = null, Dictionary<string, PlayerDataObject> data = null) => (Id, Data) = (id, data);

        public string Id { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions { Member }

        public PlayerDataObject(VisibilityOptions visibility, string value = null) => (Visibility, Value) = (visibility, value);

        public VisibilityOptions Visibility { get; set; }
        public string Value { get; set; }
    }

    public class DataObject
    {
        public enum VisibilityOptions { Member }

        public DataObject(VisibilityOptions visibility, string value = null) => (Visibility, Value) = (visibility, value);

        public VisibilityOptions Visibility { get; set; }
        public string Value { get; set; }
    }

    public class QueryFilter
    {
        public enum FieldOptions { AvailableSlots }
        public enum OpOptions { GT }

        /// <summary>
        /// Field and operator are not kept; QueryLobbiesAsync treats every filter as free places
        /// greater than Value.
        /// </summary>
        public QueryFilter(FieldOptions field, string value, OpOptions op) => Value = value;

        public string Value { get; }
    }

    public class QueryOrder
    {
        public enum FieldOptions { Created }

        public QueryOrder(bool asc, FieldOptions field) => Asc = asc;

        public bool Asc { get; }
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; set; }
    }
}

namespace Unity.Services.Lobbies
{
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message) { }
    }

    public class CreateLobbyOptions
    {
        public Player Player { get; set; }
        public bool IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class JoinLobbyByIdOptions
    {
        public Player Player { get; set; }
    }

    public class QueryLobbiesOptions
    {
        public int Count { get; set; }
        public List<QueryFilter> Filters { get; set; }
        public List<QueryOrder> Order { get; set; }
    }

    public static class Lobbies
    {
        public static LobbyService Instance => LobbyService.Instance;
    }

    public class LobbyService
    {
        public static LobbyService Instance { get; } = new LobbyService();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            // IsPrivate is ignored, so private lobbies are listed too, unlike the Lobby service,
            // which leaves them out of queries.
            var lobby = new Lobby
            {
                Id = ServiceStore.NewId(), Name = lobbyName, MaxPlayers = maxPlayers, HostId = AuthenticationService.Instance.PlayerId,
                Players = new List<Player> { options.Player }, Data = options.Data, Created = DateTime.UtcNow
            };
            return Task.FromResult(ServiceStore.Change(store =>
            {
                store.Lobbies.Add(lobby);
                return lobby;
            }));
        }

        // AvailableSlots and GT are the only filter field and operator here, Created the only order.
        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options)
        {
            // No lobby is dropped for missing heartbeats here, while the Lobby service stops
            // listing lobbies whose host stops sending them.
            IEnumerable<Lobby> lobbies = ServiceStore.Read().Lobbies;
            foreach (QueryFilter filter in options.Filters ?? new List<QueryFilter>())
                lobbies = lobbies.Where(lobby => lobby.MaxPlayers - lobby.Players.Count > int.Parse(filter.Value));
            foreach (QueryOrder order in options.Order ?? new List<QueryOrder>())
                lobbies = order.Asc ? lobbies.OrderBy(lobby => lobby.Created) : lobbies.OrderByDescending(lobby => lobby.Created);
            return Task.FromResult(new QueryResponse { Results = lobbies.Take(options.Count).ToList() });
        }

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options) => Task.FromResult(Change(lobbyId, (store, lobby) =>
        {
            if (lobby.Players.Count >= lobby.MaxPlayers) throw new LobbyServiceException($"Lobby {lobby.Name} is full");
            lobby.Players.Add(options.Player);
        }));

        public Task RemovePlayerAsync(string lobbyId, string playerId) =>
            Task.FromResult(Change(lobbyId, (store, lobby) => lobby.Players.RemoveAll(player => player.Id == playerId)));

        /// <summary>
        /// Any caller may delete a lobby here; the Lobby service allows only its host.
        /// </summary>
        public Task DeleteLobbyAsync(string lobbyId) => Task.FromResult(Change(lobbyId, (store, lobby) => store.Lobbies.Remove(lobby)));

        public Task SendHeartbeatPingAsync(string lobbyId) => Task.FromResult(Change(lobbyId, (store, lobby) => lobby.LastHeartbeat = DateTime.UtcNow));

        static Lobby Change(string lobbyId, Action<ServiceStore, Lobby> change) => ServiceStore.Change(store =>
        {
            Lobby lobby = store.Lobbies.FirstOrDefault(l => l.Id == lobbyId) ?? throw new LobbyServiceException($"Lobby {lobbyId} not found");
            change(store, lobby);
            return lobby;
        });
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; set; }
    }

    public class JoinAllocation
    {
        public Guid AllocationId { get; set; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();

        /// <summary>
        /// maxConnections is ignored, and nothing is stored until a join code is asked for.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections) => Task.FromResult(new Allocation { AllocationId = Guid.NewGuid() });

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            string joinCode = ServiceStore.NewId().Substring(0, 6);
            ServiceStore.Change(store => store.JoinCodes[joinCode] = allocationId);
            return Task.FromResult(joinCode);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode) => Task.FromResult(new JoinAllocation
        {
            AllocationId = ServiceStore.Read().JoinCodes.TryGetValue(joinCode, out Guid id) ? id : throw new RelayServiceException($"Join code {joinCode} not found")
        });
    }
}
