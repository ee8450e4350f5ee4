/*
 * Declares client event logging and reading. RegisterAsync stores an event of a given type about
 * an optional entity. The reads are scoped by client id: a paged filtered list, one event by id,
 * and an entity's timeline.
 */
using Melrarex.Application.DTO.ClientEvent;
using Melrarex.Application.DTO.Common;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.Interfaces.Services.ClientEvent
{
    public interface IClientEventService
    {
        /// <summary>
        /// This takes no client id, unlike the reads. Event data is an untyped object, entityId may
        /// be null, and the stored domain entity is returned rather than a response DTO.
        /// </summary>
        Task<Melrarex.Domain.Entities.ClientEvent> RegisterAsync(ClientEventType type, EventEntityType entityType, int? entityId, object data);
        Task<PagedResult<ClientEventResponse>> GetEventsAsync(int clientId, ClientEventFilterRequest filter);
        /// <summary>
        /// Event ids are long here, while entity ids in GetTimelineAsync are int.
        /// </summary>
        Task<ClientEventResponse> GetEventByIdAsync(int clientId, long id);
        Task<List<ClientEventResponse>> GetTimelineAsync(int clientId, EventEntityType entityType, int entityId);
    }
}
