using System;

namespace CommandLine
{
    /// <summary>
    /// Marks a public field as a command line option. The option's name is the field's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ArgumentAttribute : Attribute
    {
        private readonly ArgumentType type;

        /// <summary>
        /// Constructs an argument attribute of the given type.
        /// </summary>
        /// <param name="type">Which of Required, Unique and Multiple apply to the option</param>
        public ArgumentAttribute(ArgumentType type)
        {
            this.type = type;
        }

        /// <summary>
        /// The option's flags.
        /// </summary>
        public ArgumentType Type { get { return type; } }

        /// <summary>
        /// The text printed beside the option in the usage.
        /// </summary>
        public string HelpText { get; set; }
    }
}
