/*
 * Selects the month (1 to 12) and year (1900 to 2100) a financial dashboard is requested for;
 * values outside these ranges fail validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melrarex.Application.DTO.Financial;

public class FinancialDashboardRequest
{
    [Range(1, 12, ErrorMessage = "O mês deve ser entre 1 e 12.")]
    public int Month { get; set; }

    [Range(1900, 2100, ErrorMessage = "O ano deve ser válido.")]
    public int Year { get; set; }
}
