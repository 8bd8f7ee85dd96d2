/*
 * Writes a log entry of any type; the caller-info attributes supply the calling member, file path
 * and line when those arguments are omitted.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

public interface ILogsDB
{
	public Task LogAsync<T>(T entry, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
}
