/*
 * Fills the public fields of an options object from command-line strings by reflection. The
 * constructor turns each attributed field into an Option record keyed by field name, plus one slot
 * for the field that takes bare arguments. ParseArgumentsWithUsage first looks for a help switch.
 * Then Parse converts each argument through Add into its Option's value list and, in a second
 * pass, checks required options and writes the values into the fields. Every problem goes through
 * Error, which records and reports it at once, so one run lists all mistakes before WriteUsage
 * prints the usage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CommandLine
{
    /// <summary>
    /// Fills the public fields marked with <see cref="ArgumentAttribute" /> from command line
    /// arguments of the form /name:value or -name:value. A bool field is set by its bare name, and
    /// arguments that start with neither / nor - go to the <see cref="DefaultArgumentAttribute" />
    /// field.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Keyed by the exact field name with the default ordinal, case-sensitive comparer, so
        /// "/Out" does not find a field named "out".
        /// </summary>
        private readonly Dictionary<string, Option> options = new Dictionary<string, Option>();
        /// <summary>
        /// Null when the type has no such field; if several fields carry DefaultArgumentAttribute,
        /// the one met last in the loop is kept.
        /// </summary>
        private readonly Option defaultOption;
        private readonly ErrorReporter reporter;
        /// <summary>
        /// Set by Error and never cleared, so one bad argument makes Parse return false even though
        /// it goes on through the rest.
        /// </summary>
        private bool hadError;

        private Parser(Type argumentType, ErrorReporter reporter)
        {
            this.reporter = reporter;
            foreach (FieldInfo field in argumentType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                ArgumentAttribute attribute = (ArgumentAttribute)Attribute.GetCustomAttribute(field, typeof(ArgumentAttribute));
                // DefaultArgumentAttribute is tested first because it is also an
                // ArgumentAttribute; a field with neither gets no Option and is never set.
                if (attribute is DefaultArgumentAttribute)
                {
                    defaultOption = new Option(field, attribute);
                }
                else if (attribute != null)
                {
                    options[field.Name] = new Option(field, attribute);
                }
            }
        }

        /// <summary>
        /// Parses args into destination. On a mistake each error is written to standard error and
        /// the usage follows; /? and /help print only the usage.
        /// </summary>
        /// <returns>true when destination was filled, false when the usage was printed</returns>
        public static bool ParseArgumentsWithUsage(string[] args, object destination)
        {
            Parser parser = new Parser(destination.GetType(), new ErrorReporter(Console.Error.WriteLine));
            // The help scan covers all arguments before any parsing, so "/?" anywhere prints the
            // usage to standard output and leaves destination untouched, even beside bad
            // arguments.
            foreach (string arg in args)
            {
                if (arg == "/?" || arg == "-?" || arg == "/help" || arg == "-help")
                {
                    parser.WriteUsage(Console.Out);
                    return false;
                }
            }

            if (parser.Parse(args, destination))
            {
                return true;
            }

            parser.WriteUsage(Console.Error);
            return false;
        }

        private bool Parse(string[] args, object destination)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    // The first colon splits name from value, so "/out:c:\x" gives name "out" and
                    // value "c:\x", while "/verbose" has colon -1 and name "verbose".
                    int colon = arg.IndexOf(':');
                    string name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
                    Option option;
                    if (!options.TryGetValue(name, out option))
                    {
                        Error("Unrecognized command line argument '" + arg + "'");
                    }
                    else if (colon < 0 && option.Field.FieldType != typeof(bool))
                    {
                        Error("Missing value for the '" + name + "' command line option");
                    }
                    else
                    {
                        // A bare switch gets here only for a bool field and passes "true";
                        // "/verbose:false" takes the colon branch and converts to false.
                        Add(option, colon < 0 ? "true" : arg.Substring(colon + 1));
                    }
                }
                else if (defaultOption == null)
                {
                    Error("Unrecognized command line argument '" + arg + "'");
                }
                else
                {
                    Add(defaultOption, arg);
                }
            }

            // This second pass runs over every option once all arguments are read, even after
            // errors, so destination can be partly filled when false is returned.
            List<Option> all = new List<Option>(options.Values);
            if (defaultOption != null)
            {
                all.Add(defaultOption);
            }

            foreach (Option option in all)
            {
                if (!option.Given && (option.Attribute.Type & ArgumentType.Required) != 0)
                {
                    Error("Missing required argument '" + option.Usage + "'");
                }
                else if (option.Field.FieldType.IsArray)
                {
                    // An array field is always replaced unless it is required and missing, so an
                    // option that is not given leaves an empty array.
                    Array array = Array.CreateInstance(option.Field.FieldType.GetElementType(), option.Values.Count);
                    ((ICollection)option.Values).CopyTo(array, 0);
                    option.Field.SetValue(destination, array);
                }
                else if (option.Values.Count > 0)
                {
                    // A scalar field that got no value keeps what it held; otherwise only the
                    // first collected value is written.
                    option.Field.SetValue(destination, option.Values[0]);
                }
            }

            return !hadError;
        }

        private void Add(Option option, string text)
        {
            // Given is set before conversion, so a value that fails to convert is reported as
            // invalid and not again as a missing required argument.
            option.Given = true;
            Type type = option.Field.FieldType.IsArray ? option.Field.FieldType.GetElementType() : option.Field.FieldType;
            object value;
            try
            {
                // Convert.ChangeType follows the current culture, so whether "1.5" converts for a
                // double field depends on the machine's settings.
                value = Convert.ChangeType(text, type);
            }
            catch (Exception)
            {
                Error("'" + text + "' is not a valid value for the '" + option.Field.Name + "' command line option");
                return;
            }

            // Without Multiple, a second occurrence is an error and the first value stays.
            if ((option.Attribute.Type & ArgumentType.Multiple) == 0 && option.Values.Count > 0)
            {
                Error("Duplicate '" + option.Field.Name + "' argument");
            }
            else if ((option.Attribute.Type & ArgumentType.Unique) != 0 && option.Values.Contains(value))
            {
                // Unique compares the converted values with Equals, so for an int field "/n:1
                // /n:01" counts as a duplicate.
                Error("Duplicate '" + text + "' value for the '" + option.Field.Name + "' argument");
            }
            else
            {
                option.Values.Add(value);
            }
        }

        private void Error(string message)
        {
            hadError = true;
            reporter(message);
        }

        private void WriteUsage(TextWriter output)
        {
            output.WriteLine("Options:");
            // Options come in dictionary order with the default argument last, and "{0,-30}" pads
            // each usage to 30 characters so the help texts line up.
            foreach (Option option in options.Values)
            {
                output.WriteLine("    {0,-30} {1}", option.Usage, option.Attribute.HelpText);
            }

            if (defaultOption != null)
            {
                output.WriteLine("    {0,-30} {1}", defaultOption.Usage, defaultOption.Attribute.HelpText);
            }
        }

        private class Option
        {
            public readonly FieldInfo Field;
            public readonly ArgumentAttribute Attribute;
            public readonly ArrayList Values = new ArrayList();
            public bool Given;

            public Option(FieldInfo field, ArgumentAttribute attribute)
            {
                Field = field;
                Attribute = attribute;
            }

            /// <summary>
            /// "/name:&lt;type&gt;", "/name" for a bool, and "&lt;name&gt;" for the default
            /// argument, with "..." where it may be given more than once.
            /// </summary>
            public string Usage
            {
                get
                {
                    Type type = Field.FieldType.IsArray ? Field.FieldType.GetElementType() : Field.FieldType;
                    // For example, an int[] field "count" with Multiple gives "/count:<int32>...",
                    // because Int32 is the type name lowered, and a bool field "verbose" gives
                    // "/verbose".
                    string usage = Attribute is DefaultArgumentAttribute ? "<" + Field.Name + ">"
                        : type == typeof(bool) ? "/" + Field.Name
                        : "/" + Field.Name + ":<" + type.Name.ToLower() + ">";
                    return (Attribute.Type & ArgumentType.Multiple) != 0 ? usage + "..." : usage;
                }
            }
        }
    }
}
