namespace CommandLine
{
	/// <summary>
	/// Delegate for error reporting
	/// </summary>
	/// <param name="message">A message</param>
    public delegate void ErrorReporter(string message);
}
