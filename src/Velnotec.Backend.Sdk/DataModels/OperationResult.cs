/*
 * Generic result that pairs an enum error code with a class payload; the parameterless and
 * error-only constructors leave Data null.
 */
using System;

namespace Velnotec.Backend.Sdk.DataModels;

public class OperationResult<TError, TData> where TError : Enum where TData : class
{
	public TData Data { get; set; }
	public TError Error { get; set; }

	public OperationResult() { }

	public OperationResult(TError error)
	{
		Error = error;
	}

	public OperationResult(TError error, TData data)
	{
		Data = data;
		Error = error;
	}
}
