/*
 * Turns an argument array into a settings object by reflection. Collect walks the public
 * properties of the settings type and its parameter groups into one flat list of OptionInfo
 * records. Parse then matches each argument against that list and writes values through the
 * recorded property and target object. Last, it checks required options and required sets.
 * IsRequested and GetHelp build the same list without a target, so they read attributes only and
 * create no objects. The IsGiven flags, and the values already written to array properties, are
 * the only state one argument passes on to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Fills a settings object from command-line arguments, as its property attributes describe.
    /// Options start with "-" and match their names case-insensitively.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Creates the settings object and every parameter group in it, then sets the options given
        /// in args. Throws MissingArgumentException or InvalidArgumentException.
        /// </summary>
        public object Parse(Type settingsType, string[] args)
        {
            // The settings type needs a public parameterless constructor. Collect then replaces
            // each group property with a new object, so any group instance the constructor made is
            // dropped.
            object settings = Activator.CreateInstance(settingsType);
            var options = new List<OptionInfo>();
            // Passing the new object as target makes each OptionInfo point at the object, settings
            // or group, that its property belongs to.
            Collect(settingsType, settings, null, options);

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // Values are consumed together with their option further down, so each argument
                // seen here must be an option name; "a -x" fails on "a".
                if (!arg.StartsWith("-"))
                {
                    throw new InvalidArgumentException($"Invalid argument '{arg}': a value that follows no option.");
                }

                // Find matches on the name after the dash, so an argument that starts with "-" but
                // names no option is rejected here.
                OptionInfo option = Find(options, arg)
                    ?? throw new InvalidArgumentException($"Unknown argument '{arg}'.");

                if (option.IsSwitch)
                {
                    option.Property.SetValue(option.Target, true);
                }
                else
                {
                    // A value is missing when the option comes last, when the next argument is
                    // empty, or when the next argument is itself a known option. A next argument
                    // like "-5" that names no option is taken as the value.
                    if (i + 1 >= args.Length || args[i + 1].Length == 0 || Find(options, args[i + 1]) != null)
                    {
                        throw new MissingArgumentException($"Missing value for argument '{arg}'.");
                    }

                    // ++i consumes the value so the loop skips it. SetValue runs before IsGiven is
                    // set and relies on that order: for an array option, the first occurrence
                    // starts from an empty array instead of the property's current value.
                    SetValue(option, arg, args[++i]);
                }

                // Switches are marked as well, so a required switch counts as given. Giving an
                // option twice is allowed; a plain value keeps the last one.
                option.IsGiven = true;
            }

            // Required options inside groups are checked too. Only the first missing one, in
            // collection order, is reported.
            OptionInfo missing = options.FirstOrDefault(o => o.IsRequired && !o.IsGiven);
            if (missing != null)
            {
                throw new MissingArgumentException($"Missing required argument '{missing.DisplayName}'.");
            }

            // Sets are gathered by name across all groups, so options in different groups can
            // share one set. For example, -a and -b both tagged "input" fail when neither is
            // given, with an error naming both and the key "input".
            foreach (var set in options.Where(o => o.RequireSet != null).GroupBy(o => o.RequireSet))
            {
                if (!set.Any(o => o.IsGiven))
                {
                    throw new MissingArgumentException(
                        $"Missing argument: one of {string.Join(", ", set.Select(o => o.DisplayName))} ({set.Key}) is required.");
                }
            }

            return settings;
        }

        /// <summary>
        /// True when every top-level required option of the settings type appears in args.
        /// </summary>
        public bool IsRequested(Type settingsType, string[] args)
        {
            // With no target, no settings or group object is created; the records carry attribute
            // data only.
            var options = new List<OptionInfo>();
            Collect(settingsType, null, null, options);

            // Only arguments starting with "-" are compared, by the name after the dash, and
            // values are not told apart from names. With no top-level required option, All yields
            // true, so any args count as requested.
            return options.Where(o => o.IsRequired && o.Group == null)
                .All(o => args.Any(arg => arg.StartsWith("-") && o.HasName(arg.Substring(1))));
        }

        /// <summary>
        /// One line per option that is not hidden, like "-p, -pid &lt;value&gt;   Description"; the options
        /// of each group follow its Description as a heading.
        /// </summary>
        public string GetHelp(Type settingsType)
        {
            var options = new List<OptionInfo>();
            Collect(settingsType, null, null, options);

            var visible = options.Where(o => !o.IsHidden).ToList();
            // A parameter with names "p" and "pid" gives "-p, -pid <value>", which is 16
            // characters. A switch gets no "<value>" suffix.
            string Syntax(OptionInfo o) => string.Join(", ", o.Names.Select(n => "-" + n)) + (o.IsSwitch ? string.Empty : " <value>");
            // The width counts the two-space indent of grouped options, so every description
            // starts in the same column. DefaultIfEmpty makes the width 0 when no option is
            // visible, instead of Max throwing.
            int width = visible.Select(o => Syntax(o).Length + (o.Group == null ? 0 : 2)).DefaultIfEmpty(0).Max();

            var builder = new StringBuilder();
            // OrderBy on a bool puts false first, so ungrouped options come before every group.
            // OrderBy is stable, so groups keep the order Collect found them in. Groups are keyed
            // by heading text, so two groups with the same heading print as one.
            foreach (var group in visible.GroupBy(o => o.Group).OrderBy(g => g.Key != null))
            {
                string indent = string.Empty;
                if (group.Key != null)
                {
                    builder.AppendLine().AppendLine(group.Key);
                    indent = "  ";
                }

                foreach (OptionInfo option in group)
                {
                    // Padding to width + 3 leaves at least three spaces before the description;
                    // with width 16, the syntax is padded to 19. With a null description, TrimEnd
                    // removes the padding.
                    builder.AppendLine(((indent + Syntax(option)).PadRight(width + 3) + option.Description).TrimEnd());
                }
            }

            // The final TrimEnd drops the last line break. With no visible option, the result is
            // an empty string.
            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// Reads the options of a type and of its parameter groups; with a target, each group object
        /// is created and set on it.
        /// </summary>
        private static void Collect(Type type, object target, string group, List<OptionInfo> options)
        {
            // A property with neither a group, switch nor parameter attribute is skipped.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var groupAttribute = property.GetCustomAttribute<ParameterGroupAttribute>();
                if (groupAttribute != null)
                {
                    // Without a target, as in help and request checks, no group object is made,
                    // and the nested options get a null target too.
                    object groupObject = null;
                    if (target != null)
                    {
                        groupObject = Activator.CreateInstance(property.PropertyType);
                        property.SetValue(target, groupObject);
                    }

                    // A nested group is named by its own heading only; the enclosing group's name
                    // is not kept. Without a Description, the property name serves as the heading.
                    Collect(property.PropertyType, groupObject, groupAttribute.Description ?? property.Name, options);
                    continue;
                }

                var switchAttribute = property.GetCustomAttribute<SwitchAttribute>();
                var parameterAttribute = property.GetCustomAttribute<ParameterAttribute>();
                if (switchAttribute == null && parameterAttribute == null)
                {
                    continue;
                }

                // When a property has both attributes, the switch wins for names, kind and
                // description. Without a style attribute the style is NumberStyles.Integer, so hex
                // input needs an explicit style.
                options.Add(new OptionInfo
                {
                    Property = property,
                    Target = target,
                    Names = switchAttribute?.Names ?? parameterAttribute.Names,
                    IsSwitch = switchAttribute != null,
                    Description = switchAttribute?.Description ?? parameterAttribute?.Description,
                    Group = group,
                    IsRequired = property.IsDefined(typeof(RequiredAttribute)),
                    RequireSet = property.GetCustomAttribute<RequireSetAttribute>()?.Set,
                    NumberStyle = property.GetCustomAttribute<NumberStyleAttribute>()?.Style ?? NumberStyles.Integer,
                    IsHidden = property.IsDefined(typeof(HiddenAttribute))
                });
            }
        }

        private static OptionInfo Find(List<OptionInfo> options, string arg)
        {
            // Returns null for anything not starting with "-". When names overlap, the option
            // collected first wins.
            return arg.StartsWith("-") ? options.FirstOrDefault(o => o.HasName(arg.Substring(1))) : null;
        }

        /// <summary>
        /// Sets a parameter's value; an array property gets the value appended to the values given
        /// earlier in the same parse, any other property keeps the last value.
        /// </summary>
        private static void SetValue(OptionInfo option, string arg, string value)
        {
            Type type = option.Property.PropertyType;
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // Earlier values are read back only when this parse already set the property, so
                // an array the constructor assigned is replaced, not extended.
                Array earlier = option.IsGiven ? (Array)option.Property.GetValue(option.Target) : Array.CreateInstance(elementType, 0);
                // The array is rebuilt one element longer each time: "-f a -f b" gives [a], then
                // [a, b].
                Array values = Array.CreateInstance(elementType, earlier.Length + 1);
                earlier.CopyTo(values, 0);
                values.SetValue(Convert(option, elementType, arg, value), earlier.Length);
                option.Property.SetValue(option.Target, values);
            }
            else
            {
                option.Property.SetValue(option.Target, Convert(option, type, arg, value));
            }
        }

        private static object Convert(OptionInfo option, Type type, string arg, string value)
        {
            if (type == typeof(string))
            {
                return value;
            }

            if (type == typeof(int))
            {
                string digits = value;
                // int.TryParse with AllowHexSpecifier does not accept a "0x" prefix, so the prefix
                // is stripped first, in either case. "0x1F" becomes "1F" and parses to 31. Without
                // the hex flag the prefix stays and parsing fails.
                if ((option.NumberStyle & NumberStyles.AllowHexSpecifier) != 0
                    && digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    digits = digits.Substring(2);
                }

                // InvariantCulture keeps parsing independent of the machine's culture.
                if (int.TryParse(digits, option.NumberStyle, CultureInfo.InvariantCulture, out int number))
                {
                    return number;
                }
            }
            else
            {
                // Only string and int, and arrays of them, are converted. Any other type fails
                // with NotSupportedException, and only when such an option is actually given.
                throw new NotSupportedException($"Options of type {type} are not supported ('{arg}').");
            }

            // Reached only when int parsing fails.
            throw new InvalidArgumentException($"Invalid value '{value}' for argument '{arg}'.");
        }
    }
}
