// Stand-in for the old CommandLine parser library that Options.cs uses: the option attributes and a
// parser that fills an options object's fields from the command line.
using System;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public string HelpText { get; set; }
    }

    /// <summary>
    /// Marks the method that returns the usage text shown for --help.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
        public string HelpText { get; set; }
    }

    public interface ICommandLineParser
    {
        bool ParseArguments(string[] args, object options);
    }

    public class CommandLineParser : ICommandLineParser
    {
        /// <summary>
        /// "-x VALUE" or "--name VALUE" sets a string field, "-x" or "--name" switches a Boolean
        /// field on. False for an unknown switch, a missing value or --help (after writing the help).
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            Type type = options.GetType();
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--help")
                {
                    MethodInfo help = type.GetMethods().FirstOrDefault(m => m.IsDefined(typeof(HelpOptionAttribute), false));
                    if (help != null)
                    {
                        Console.WriteLine(help.Invoke(options, null));
                    }
                    return false;
                }

                FieldInfo field = type.GetFields().FirstOrDefault(f => Names(f, args[i]));
                if (field == null)
                {
                    return false;
                }
                if (field.FieldType == typeof(bool))
                {
                    field.SetValue(options, true);
                }
                else if (i + 1 < args.Length)
                {
                    field.SetValue(options, args[++i]);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Names(FieldInfo field, string arg)
        {
            var option = field.GetCustomAttribute<OptionAttribute>();
            return option != null
                && ((option.ShortName != null && arg == "-" + option.ShortName) || arg == "--" + option.LongName);
        }
    }
}
