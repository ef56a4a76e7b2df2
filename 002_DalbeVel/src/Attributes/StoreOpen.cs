using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Options;
using VallaRix.Models;

namespace DalbeVel.Attributes;

/// <summary>
/// While UseOpenCloseDaysHours is on, answers 503 outside the configured days and hours. Hours
/// that close before they open run past midnight.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class StoreOpen : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var storeHoursOptions = context.HttpContext.RequestServices.GetRequiredService<IOptionsSnapshot<StoreHoursOptions>>().Value;
        if (!storeHoursOptions.UseOpenCloseDaysHours || IsOpen(storeHoursOptions, DateTime.Now))
        {
            return;
        }

        context.Result = new ObjectResult(new
        {
            message = "The store is currently closed.",
            storeDown = new
            {
                days = storeHoursOptions.OpenDays,
                hrsOpen = storeHoursOptions.OpenHours.ToString("hh\\:mm"),
                hrsClose = storeHoursOptions.CloseHours.ToString("hh\\:mm")
            }
        })
        { StatusCode = StatusCodes.Status503ServiceUnavailable };
    }

    private static bool IsOpen(StoreHoursOptions storeHoursOptions, DateTime now)
    {
        if (!storeHoursOptions.OpenDays.Contains(now.DayOfWeek.ToString(), StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        var time = now.TimeOfDay;
        return storeHoursOptions.OpenHours <= storeHoursOptions.CloseHours
            ? time >= storeHoursOptions.OpenHours && time < storeHoursOptions.CloseHours
            : time >= storeHoursOptions.OpenHours || time < storeHoursOptions.CloseHours;
    }
}
