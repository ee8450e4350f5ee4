/*
 * Records events about entities and reads them back for a given client. RegisterAsync stamps the
 * event with the current user id from the tenant provider and that user's name, serializes any
 * payload to camelCase JSON, and stores it. Every read first calls ResolveTenantAsync, which sets
 * the client's schema on the shared tenant provider before the event repository is queried.
 * Responses turn enum values into their names and re-parse the stored JSON into a JsonElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Melrarex.Application.DTO.ClientEvent;
using Melrarex.Application.DTO.Common;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Exceptions;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Interfaces.Services.ClientEvent
{
    public class ClientEventService : IClientEventService
    {
        /// <summary>
        /// Upper bound for a requested page size. Zero or negative sizes fall back to 25 in
        /// GetEventsAsync instead.
        /// </summary>
        private const int MaxPageSize = 100;

        /// <summary>
        /// Shared across calls. Property names are written in camelCase, so a property OldName is
        /// stored as "oldName".
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        private readonly IClientEventRepository _clientEventRepository;
        private readonly IUserRepository _userRepository;
        private readonly IClientRepository _clientRepository;
        private readonly ITenantProvider _tenantProvider;

        public ClientEventService(
            IClientEventRepository clientEventRepository,
            IUserRepository userRepository,
            IClientRepository clientRepository,
            ITenantProvider tenantProvider)
        {
            _clientEventRepository = clientEventRepository;
            _userRepository = userRepository;
            _clientRepository = clientRepository;
            _tenantProvider = tenantProvider;
        }

        public async Task<Domain.Entities.ClientEvent> RegisterAsync(ClientEventType type, EventEntityType entityType, int? entityId, object? data)
        {
            // The signed-in user's id is stored. A value of 0 or less is treated as
            // having no user, so UserId and UserName are left null.
            int userId = _tenantProvider.GetUserId();

            string? userName = null;
            if (userId > 0)
            {
                Domain.Entities.User? user = await _userRepository.GetByIdAsync(userId);
                // If the user row is missing, UserName stays null while UserId is still stored.
                userName = user?.Name;
            }

            // Null data stores a null DataJson rather than the JSON text "null". CreationTime is
            // always UTC.
            var clientEvent = new Domain.Entities.ClientEvent
            {
                Type = type,
                EntityType = entityType,
                EntityId = entityId,
                DataJson = data is null ? null : JsonSerializer.Serialize(data, SerializerOptions),
                UserId = userId > 0 ? userId : null,
                UserName = userName,
                CreationTime = DateTime.UtcNow
            };

            return await _clientEventRepository.CreateAsync(clientEvent);
        }

        public async Task<PagedResult<ClientEventResponse>> GetEventsAsync(int clientId, ClientEventFilterRequest filter)
        {
            await ResolveTenantAsync(clientId);

            // Out-of-range paging is clamped instead of rejected: page 0 becomes 1, pageSize 0
            // becomes 25, and pageSize 500 becomes 100.
            int page = filter.Page < 1 ? 1 : filter.Page;
            int pageSize = filter.PageSize < 1 ? 25 : Math.Min(filter.PageSize, MaxPageSize);

            DateTime? to = filter.To;
            // A To value at exactly midnight is read as a whole day and moved to its last tick,
            // 23:59:59.9999999, so events later that day still match. Any other time of day is
            // used as given.
            if (to.HasValue && to.Value.TimeOfDay == TimeSpan.Zero)
            {
                to = to.Value.Date.AddDays(1).AddTicks(-1);
            }

            (List<Domain.Entities.ClientEvent> items, int total) = await _clientEventRepository.GetPagedAsync(
                filter.EntityType,
                filter.EntityId,
                filter.Type,
                filter.From,
                to,
                page,
                pageSize);

            // Page and PageSize echo the clamped values, not the raw filter.
            return new PagedResult<ClientEventResponse>
            {
                Items = items.Select(ToResponse).ToList(),
                Page = page,
                PageSize = pageSize,
                Total = total
            };
        }

        public async Task<ClientEventResponse?> GetEventByIdAsync(int clientId, long id)
        {
            await ResolveTenantAsync(clientId);

            Domain.Entities.ClientEvent? clientEvent = await _clientEventRepository.GetByIdAsync(id);
            // A missing event gives null instead of an exception. Only an unknown client throws.
            return clientEvent is null ? null : ToResponse(clientEvent);
        }

        public async Task<List<ClientEventResponse>> GetTimelineAsync(int clientId, EventEntityType entityType, int entityId)
        {
            await ResolveTenantAsync(clientId);

            List<Domain.Entities.ClientEvent> events = await _clientEventRepository.GetByEntityAsync(entityType, entityId);
            return events.Select(ToResponse).ToList();
        }

        /// <summary>
        /// Changes shared state: the tenant provider keeps this client's schema after the call. An
        /// unknown client throws ClientNotFound before anything is changed.
        /// </summary>
        private async Task ResolveTenantAsync(int clientId)
        {
            Domain.Entities.Client? client = await _clientRepository.GetByIdAsync(clientId);
            if (client is null)
            {
                throw new UserFriendlyException(ErrorType.ClientNotFound);
            }

            _tenantProvider.SetTenantSchema(client.SchemaName);
        }

        private static ClientEventResponse ToResponse(Domain.Entities.ClientEvent ev)
        {
            return new ClientEventResponse
            {
                Id = ev.Id,
                Type = ev.Type.ToString(),
                EntityType = ev.EntityType.ToString(),
                EntityId = ev.EntityId,
                Data = ParseData(ev.DataJson),
                UserId = ev.UserId,
                UserName = ev.UserName,
                CreationTime = ev.CreationTime
            };
        }

        private static JsonElement? ParseData(string? dataJson)
        {
            if (string.IsNullOrWhiteSpace(dataJson))
            {
                return null;
            }

            // Malformed stored JSON becomes a null Data field instead of failing the whole
            // response.
            try
            {
                using var document = JsonDocument.Parse(dataJson);
                // Clone is needed because the document is disposed when the using scope ends, and
                // the clone stays valid afterwards.
                return document.RootElement.Clone();
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
