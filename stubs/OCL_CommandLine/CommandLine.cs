// Stand-in for the outside command-line library OCL_CommandLine: CommandLine parses program arguments against
// options, a Switch (on when given) or a Flag (takes the next argument as its value), and keeps the rest as
// positional Arguments; CommandLineException reports a bad command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace OCL_CommandLine
{
    /// <summary>
    /// An option. Its names are patterns: a leading "/", "-" or "--" is not part of the name (arguments may use any
    /// of them), "[...]" marks an optional part (e.g. "--dest[ination][s]" matches dest, dests, destination and
    /// destinations) and names are matched case-insensitively.
    /// </summary>
    public interface IOption
    {
        bool TakesValue { get; }

        /// <summary>True if this option is called name (an argument without its leading "/", "-" or "--").</summary>
        bool Matches(string name);
    }

    /// <summary>An option that is on when given and takes no value.</summary>
    public class Switch : IOption
    {
        private readonly string name;
        private readonly HashSet<string> names;

        public Switch(string name, params string[] aliases)
        {
            this.name = name;
            names = CommandLine.ExpandNames(new[] { name }.Concat(aliases));
        }

        public bool TakesValue => false;

        public bool Matches(string argumentName) => names.Contains(argumentName);

        public override string ToString() => name;
    }

    /// <summary>An option that takes the argument after it as its value.</summary>
    public class Flag : IOption
    {
        private readonly string name;
        private readonly HashSet<string> names;

        /// <param name="defaultValue">The value when the flag is not given.</param>
        /// <param name="names">The flag's names; the first is used in messages.</param>
        public Flag(string defaultValue, params string[] names)
        {
            if (names.Length == 0)
            {
                throw new ArgumentException("A flag needs a name.", nameof(names));
            }
            DefaultValue = defaultValue;
            name = names[0];
            this.names = CommandLine.ExpandNames(names);
        }

        internal string DefaultValue { get; }

        public bool TakesValue => true;

        public bool Matches(string argumentName) => names.Contains(argumentName);

        public override string ToString() => name;
    }

    /// <summary>
    /// A parsed command line. An argument starting with "/", "-" or "--" is an option, unless the rest contains a
    /// '/' or '\' or the argument names an existing file or folder (so paths can be given); the argument after a
    /// Flag is its value whatever it looks like. Other arguments are kept, in order, in <see cref="Arguments"/>.
    /// An unknown option, a Flag without a value or a Flag given twice throws CommandLineException.
    /// </summary>
    public class CommandLine
    {
        private readonly Dictionary<IOption, string> given = new Dictionary<IOption, string>();

        public CommandLine(string[] args, params IOption[] options)
        {
            var arguments = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string name = OptionName(args[i]);
                IOption option = name == null ? null : options.FirstOrDefault(o => o.Matches(name));
                if (option == null)
                {
                    if (name != null && !File.Exists(args[i]) && !Directory.Exists(args[i]))
                    {
                        throw new CommandLineException($"Unknown option \"{args[i]}\".");
                    }
                    arguments.Add(args[i]);
                    continue;
                }

                string value = null;
                if (option.TakesValue)
                {
                    if (given.ContainsKey(option))
                    {
                        throw new CommandLineException($"{option} is given more than once.");
                    }
                    if (++i == args.Length)
                    {
                        throw new CommandLineException($"{option} needs a value after it.");
                    }
                    value = args[i];
                }
                given[option] = value;
            }
            Arguments = arguments.ToArray();
        }

        /// <summary>The arguments that are not options or option values, in order.</summary>
        public string[] Arguments { get; }

        /// <summary>True if the option was given.</summary>
        public bool HasValueFor(IOption option) => given.ContainsKey(option);

        public bool ValueOf(Switch option) => HasValueFor(option);

        /// <summary>The flag's value, or the flag's default value if not given.</summary>
        public string ValueOf(Flag option) => ValueOf(option, option.DefaultValue);

        public string ValueOf(Flag option, string defaultValue)
        {
            string value;
            return given.TryGetValue(option, out value) ? value : defaultValue;
        }

        /// <summary>Expands option name patterns into the set of names they match.</summary>
        internal static HashSet<string> ExpandNames(IEnumerable<string> patterns)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pattern in patterns)
            {
                names.UnionWith(Expand(StripPrefix(pattern)));
            }
            return names;
        }

        private static List<string> Expand(string pattern)
        {
            int open = pattern.IndexOf('[');
            if (open < 0)
            {
                if (pattern.IndexOf(']') >= 0)
                {
                    throw new ArgumentException($"Unbalanced ']' in option pattern \"{pattern}\".");
                }
                return new List<string> { pattern };
            }

            int close = open, depth = 0;
            do
            {
                if (close == pattern.Length)
                {
                    throw new ArgumentException($"Unbalanced '[' in option pattern \"{pattern}\".");
                }
                depth += pattern[close] == '[' ? 1 : pattern[close] == ']' ? -1 : 0;
                close++;
            }
            while (depth > 0);

            string head = pattern.Substring(0, open);
            List<string> inners = Expand(pattern.Substring(open + 1, close - open - 2));
            var result = new List<string>();
            foreach (string tail in Expand(pattern.Substring(close)))
            {
                result.Add(head + tail);
                result.AddRange(inners.Select(inner => head + inner + tail));
            }
            return result;
        }

        private static string StripPrefix(string text)
        {
            return text.StartsWith("--") ? text.Substring(2) : text.StartsWith("-") || text.StartsWith("/") ? text.Substring(1) : text;
        }

        /// <summary>The option name in an argument, or null if the argument is not an option.</summary>
        private static string OptionName(string argument)
        {
            if (!argument.StartsWith("/") && !argument.StartsWith("-"))
            {
                return null;
            }
            string name = StripPrefix(argument);
            return name.Length == 0 || name.IndexOfAny(new[] { '/', '\\' }) >= 0 ? null : name;
        }
    }

    [Serializable]
    public class CommandLineException : Exception
    {
        public CommandLineException(string message)
            : base(message)
        {
        }

        public CommandLineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CommandLineException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
