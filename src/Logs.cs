using System.Collections.Generic;

// The findings of a validation, in the order they were made.
public class Logs : List<LogEvent>
{
}

// One finding of a validation and how serious it is.
public class LogEvent
{
	public enum ErrorLevel { Info, Warning, Error }

	public ErrorLevel Level;
	public string Message;

	public LogEvent(ErrorLevel level, string message)
	{
		Level = level;
		Message = message;
	}
}
