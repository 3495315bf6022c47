namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// A command run with the settings parsed from the command line.
    /// </summary>
    public abstract class Command<TResult, TSettings>
    {
        public abstract TResult Invoke(TSettings settings);
    }
}
