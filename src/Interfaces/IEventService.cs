/*
 * Declares event creation, with a separate method for license-request events, and retrieval of all
 * events or of one event by id.
 */
using Melrarex.Application.DTO.Event;
using Melrarex.Domain.Entities;

namespace Melrarex.Application.Interfaces;

public interface IEventService
{
    Task<Event> CreateEventAsync(EventCreateRequest request);
    Task<Event> CreateLicenseRequestEventAsync(EventCreateRequest request);
    Task<List<Event>> GetAllEventsAsync();
    Task<Event> GetEventByIdAsync(int id);
}
