/*
 * User record that also keeps recent timestamps of locks, reboots, shutdowns and panics. Each of
 * these actions has a Log method that pushes the current UTC time to the front of its list and
 * trims the list to the ten newest entries. A matching Remaining method subtracts the entries made
 * this month from a given limit and never returns less than zero.
 */
using Velnotec.Sdk.Enums;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnotec.Sdk.Models;

public class User
{
	public Guid Id { get; set; }

	public string FirstName { get; set; }

	public string LastName { get; set; }

	public string Email { get; set; }

	public int IdlesCount { get; set; }
	public int IdleDuration { get; set; }= 1;
	public DateTimeOffset LastSeen { get; set; }

	/// <summary>
	/// Holds the newest entries first; LogLock caps the list at ten, so at most ten locks are
	/// counted in any month.
	/// </summary>
	public LinkedList<DateTimeOffset> LocksTimes { get; set; } = new();

	public long GetLocksRemaining(long subscriptionLimit)
	{
		var now = DateTimeOffset.UtcNow;
		// The month starts at midnight UTC on day 1, and only entries strictly after that instant
		// count. Example: limit 5 with 3 entries this month gives 2, and limit 2 with 3 entries
		// gives 0.
		var firstOfMonth =new DateTimeOffset( now.Year, now.Month, 1, 0,0,0,TimeSpan.Zero);
		var result =  subscriptionLimit - LocksTimes.Where(d => d > firstOfMonth).Count();
		return result >= 0 ? result : 0;
	}

	public void LogLock()
	{
		// The list is recreated here when it has been set to null, before the new time is added.
		if (LocksTimes == null) 
			LocksTimes = new LinkedList<DateTimeOffset>();
		
		LocksTimes.AddFirst(DateTimeOffset.UtcNow);
		
		// Removing from the end drops the oldest entries, because new ones are added at the front.
		while (LocksTimes.Count > 10)
			LocksTimes.RemoveLast();
	}

	public LinkedList<DateTimeOffset> RebootTimes{ get; set; } = new();

	public long GetRebootsRemaining(long subscriptionLimit)
	{
		var now = DateTimeOffset.UtcNow;
		// Same monthly count as for locks, applied to the reboot list.
		var firstOfMonth =new DateTimeOffset( now.Year, now.Month, 1, 0,0,0,TimeSpan.Zero);
		var result =  subscriptionLimit - RebootTimes.Where(d => d > firstOfMonth).Count();
		return result >= 0 ? result : 0;
	}

	public void LogReboot()
	{
		if (RebootTimes == null) 
			RebootTimes = new LinkedList<DateTimeOffset>();
		
		RebootTimes.AddFirst(DateTimeOffset.UtcNow);
		
		// Keeps only the ten newest reboots.
		while (RebootTimes.Count > 10)
			RebootTimes.RemoveLast();
	}

	public LinkedList<DateTimeOffset> ShutdownTimes { get; set; } = new();

	public long GetShutdownsRemaining(long subscriptionLimit)
	{
		var now = DateTimeOffset.UtcNow;
		// Same monthly count as for locks, applied to the shutdown list.
		var firstOfMonth =new DateTimeOffset( now.Year, now.Month, 1, 0,0,0,TimeSpan.Zero);
		var result =  subscriptionLimit - ShutdownTimes.Where(d => d > firstOfMonth).Count();
		return result >= 0 ? result : 0;
	}

	public void LogShutdown()
	{
		if (ShutdownTimes == null) 
			ShutdownTimes = new LinkedList<DateTimeOffset>();
		
		ShutdownTimes.AddFirst(DateTimeOffset.UtcNow);
		
		// Keeps only the ten newest shutdowns.
		while (ShutdownTimes.Count > 10)
			ShutdownTimes.RemoveLast();
	}

	public LinkedList<DateTimeOffset> PanicTimes { get; set; } = new();

	public long GetPanicsRemaining(long subscriptionLimit)
	{
		var now = DateTimeOffset.UtcNow;
		// Same monthly count as for locks, applied to the panic list.
		var firstOfMonth =new DateTimeOffset( now.Year, now.Month, 1, 0,0,0,TimeSpan.Zero);
		var result =  subscriptionLimit - PanicTimes.Where(d => d > firstOfMonth).Count();
		return result >= 0 ? result : 0;
	}

	public void LogPanic()
	{
		if (PanicTimes == null) 
			PanicTimes = new LinkedList<DateTimeOffset>();
		
		PanicTimes.AddFirst(DateTimeOffset.UtcNow);
		
		// Keeps only the ten newest panics.
		while (PanicTimes.Count > 10)
			PanicTimes.RemoveLast();
	}

	public UserSettings? Settings { get; set; }

	/// <summary>
	/// Indicates that the user has disabled the in-app review prompt.
	/// Default it is false.
	/// </summary>
	public bool DisabledReviewAppPrompt { get; set; }

	public DateTimeOffset LastReviewNotification { get; set; } = DateTimeOffset.MinValue;
}
