using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Title and description of a command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public string Description { get; set; }
    }
}
