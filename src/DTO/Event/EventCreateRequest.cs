/*
 * Carries an event's type, plus optional free text and optional data of any shape.
 */
using System.ComponentModel.DataAnnotations;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.DTO.Event;

public class EventCreateRequest
{
    public EventType Type { get; set; }

    public string? Text { get; set; }

    public object? Data { get; set; }

}
