namespace tftool
{
	/// <summary>
	/// Defines the interface for a command.  The instance 
	/// will be created by the command factory and injected 
	/// into the main entrypoint for execution.
	/// </summary>
	interface ICommand
	{
		/// <summary>
		/// Executes a command.
		/// </summary>
		/// <param name="args">the command line arguments</param>
		/// <returns>the command exit code</returns>
		int Execute (ICommandArguments args);
	}

	/// <summary>
	/// Marks the structure that holds a command's arguments. The parser fills its public
	/// fields.
	/// </summary>
	interface ICommandArguments
	{
	}

	/// <summary>
	/// Defines a factory method for creating commands.
	/// </summary>
	/// <returns>a command instance</returns>
	internal delegate ICommand CommandFactory ();

	/// <summary>
	/// Defines a factory method for creating a structure to hold
	/// command line arguments
	/// </summary>
	/// <returns>a structure to hold command line arguments</returns>
	internal delegate ICommandArguments CommandArgumentsFactory ();
}
