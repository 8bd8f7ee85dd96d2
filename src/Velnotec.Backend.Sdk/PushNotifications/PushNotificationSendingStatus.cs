/*
 * Outcome of one push send, separating retryable failures from permanently unreachable targets.
 */
namespace Velnotec.Backend.Sdk.PushNotifications;

public enum PushNotificationSendingStatus
{
	Success,
	RetryableFailure,
	PermanentlyUnreachable,
	UnknownResult,
}
