/*
 * A retry policy that waits five seconds before every reconnect attempt and, because it never
 * returns null, never gives up.
 */
namespace Velnotec.Windows.Service.Services;

using Microsoft.AspNetCore.SignalR.Client;

using System;

public class SignalRReconnectPolicy : IRetryPolicy
{
    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        return TimeSpan.FromSeconds(5);
    }
}
