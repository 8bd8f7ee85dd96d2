/*
 * A background service whose constructor queues an empty task on the thread pool and whose
 * ExecuteAsync finishes at once without doing any work.
 */
namespace Velnotec.Windows.Service.Services;

using Microsoft.Extensions.Hosting;


using System.Runtime;

using System.Threading;
using System.Threading.Tasks;

public class ClockService : BackgroundService
{
    Task looper;

    public ClockService()
    {
        looper = Task.Run(async () =>
        {

        });
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {

    }
}
