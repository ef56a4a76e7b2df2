namespace DalbeVel.Classes;

/// <summary>
/// Hangfire's hourly job (only with Hangfire on). No mail server is configured for this service,
/// so the job writes its run to the log.
/// </summary>
public class MailGlobalScheduler
{
    public void SendMailAtStartDay(IServiceProvider serviceProvider)
    {
        var logger = serviceProvider.GetRequiredService<ILogger<MailGlobalScheduler>>();
        logger.LogInformation("SendMailAtStartDay {Time}", DateTime.Now);
    }
}
