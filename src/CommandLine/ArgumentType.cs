using System;

namespace CommandLine
{
    /// <summary>
    /// Argument types supported by the command line parser. Used by the <see cref="ArgumentAttribute" /> constructor.
    /// </summary>
    [Flags]
    public enum ArgumentType
    {
        /// <summary>
        /// Indicates a <see cref="ArgumentAttribute.DefaultAlias" /> or <see cref="ArgumentAttribute.LongName" /> is required
        /// </summary>
        Required = 1,
        /// <summary>
        /// Indicates a <see cref="ArgumentAttribute.DefaultAlias" /> or <see cref="ArgumentAttribute.LongName" /> may only be specified once
        /// </summary>
        Unique = 2,
        /// <summary>
        /// Indicates a <see cref="ArgumentAttribute.DefaultAlias" /> or <see cref="ArgumentAttribute.LongName" /> can be specified more than once
        /// </summary>
        Multiple = 4,
        /// <summary>
        /// Zero, meaning no flags set. Neither Multiple nor Unique applies to the argument.
        /// </summary>
        AtMostOnce = 0,
        /// <summary>
        /// Basically, this is just an alias for <see cref="Multiple" />
        /// </summary>
        LastOccurenceWins = ArgumentType.Multiple,
        /// <summary>
        /// Convenience for combing <see cref="Unique" /> and <see cref="Multiple" />
        /// </summary>
        MultipleUnique = (ArgumentType.Multiple | ArgumentType.Unique)
    }
}
