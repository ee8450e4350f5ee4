/*
 * Declares one call that turns a FinancialDashboardRequest into the dashboard's
 * FinancialDashboardResponse.
 */
using System.Threading.Tasks;
using Melrarex.Application.DTO.Financial;

namespace Melrarex.Application.Interfaces.Services.Financial
{
    public interface IFinancialDashboardService
    {
        Task<FinancialDashboardResponse> GetDashboardDataAsync(FinancialDashboardRequest request);
    }
}
