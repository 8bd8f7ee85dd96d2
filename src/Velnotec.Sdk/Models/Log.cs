/*
 * Wraps a payload of any type with an id, a timestamp, a source name and a caller file path and
 * line number.
 */
namespace Velnotec.Sdk.Models;

public class Log<T>
{
    /// <summary>
    /// Each argument is stored as given, so no value is checked or defaulted.
    /// </summary>
    public Log(Guid id, T data, DateTimeOffset time, string source, string sourceFilePath, int sourceLineNumber)
    {
        Id = id;
        Data = data;
        Time = time;
        Source = source;
        SourceFilePath = sourceFilePath;
        SourceLineNumber = sourceLineNumber;
    }

    public Guid Id { get; set; }
    public T Data { get; set; }
    public DateTimeOffset Time { get; set; }
    public string Source { get; set; }
    public string SourceFilePath { get; set; }
    public int SourceLineNumber { get; set; }
}
