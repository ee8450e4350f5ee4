/*
 * Creates and reads events through the event repository. Request data is stored in DataJson as
 * camelCase JSON text, or as null when no data is given, and each event gets a UTC creation time.
 * License-request events take a stricter path. Their type must be RequestLicense, and the receipt
 * URL inside their data must pass host-prefix and file-extension checks before anything is saved.
 */
using Melrarex.Application.DTO.Event;
using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;

namespace Melrarex.Application.Services;

public class EventService : Melrarex.Application.Interfaces.IEventService
{
    private readonly IEventRepository _eventRepository;

    public EventService(IEventRepository eventRepository)
    {
        _eventRepository = eventRepository;
    }
    /// <summary>
    /// Accepts any event type and any data shape; only the license-request method restricts the
    /// type and validates the data.
    /// </summary>
    public async Task<Event> CreateEventAsync(EventCreateRequest request)
    {
        var newEvent = new Event
        {
            Type = request.Type,
            Text = request.Text,
            CreationTime = DateTime.UtcNow,
            DataJson = request.Data != null
                ? System.Text.Json.JsonSerializer.Serialize(request.Data, new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
                })
                : null
        };
        await _eventRepository.CreateAsync(newEvent);
        return newEvent;
    }
    public async Task<Event> CreateLicenseRequestEventAsync(EventCreateRequest request)
    {
        // Any other type is refused with a fixed message before validation runs.
        if (request.Type != EventType.RequestLicense)
        {
            throw new Exception("Não foi possível criar um novo evento.");
        }
        else
        {
            // Validation signals failure by throwing, so the event is built and saved only if
            // every check passed.
            validateNewLicenseForm(request);

            var newEvent = new Event
            {
                Type = request.Type,
                Text = request.Text,
                CreationTime = DateTime.UtcNow,
                DataJson = request.Data != null
                    ? System.Text.Json.JsonSerializer.Serialize(request.Data, new System.Text.Json.JsonSerializerOptions
                    {
                        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
                    })
                    : null
            };
            await _eventRepository.CreateAsync(newEvent);
            return newEvent;
        }
    }

    /// <summary>
    /// Turns request.Data into text with ToString, parses that text as JSON, then reads the
    /// "receipt" string property; GetProperty throws if the property is missing. The URL must start
    /// with a fixed image-host prefix and end in .jpg, .png or .pdf. The comparisons are
    /// case-sensitive, so ".PNG" is refused.
    /// </summary>
    private bool validateNewLicenseForm(EventCreateRequest request)
    {
        System.Text.Json.JsonElement data = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(request.Data.ToString());
        string receiptUrl = data.GetProperty("receipt").GetString();

        if (!receiptUrl.StartsWith("https://res.cloudinary.com/"))
        {
            throw new Exception("URL de comprovante inválida.");
        }

        if (!receiptUrl.EndsWith(".jpg") && !receiptUrl.EndsWith(".png") && !receiptUrl.EndsWith(".pdf"))
        {
            throw new Exception("Formato de arquivo não permitido.");
        }

        return true;
    }

    public async Task<List<Event>> GetAllEventsAsync()
    {
        return await _eventRepository.GetAllAsync();
    }

    public async Task<Event?> GetEventByIdAsync(int id)
    {
        var event_ = await _eventRepository.GetByIdAsync(id);
        if (event_ == null)
            return null;
        return event_;
    }
}
