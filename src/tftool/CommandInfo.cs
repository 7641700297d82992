/*
 * Immutable description of one command: the word that selects it, its help text, and factories for
 * the command object and for its arguments object.
 */
namespace tftool
{
    internal struct CommandInfo
    {
        private readonly string name;
        private readonly string description;
        private readonly CommandFactory commandFactory;
        private readonly CommandArgumentsFactory argumentsFactory;

        public CommandInfo(string name, string description, CommandFactory commandFactory, CommandArgumentsFactory argumentsFactory)
        {
            this.name = name;
            this.description = description;
            this.commandFactory = commandFactory;
            this.argumentsFactory = argumentsFactory;
        }

        public string Name { get { return name; } }

        public string Description { get { return description; } }

        public CommandArgumentsFactory ArgumentsFactory { get { return argumentsFactory; } }

        public CommandFactory CommandFactory { get { return commandFactory; } }

        public bool IsCommand(string command) {
            // Culture-aware, case-insensitive comparison, so "Changes" selects the "changes"
            // command; a null command compares unequal to any non-null name and gives false.
            return string.Compare(command, Name, true) == 0;
        }
    }
}
