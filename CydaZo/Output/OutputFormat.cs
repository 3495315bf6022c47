/*
 * Lists the output formats available, a table or JSON.
 */
namespace CydaZo.Output
{
    public enum OutputFormat
    {
        Tabular,
        Json
    }
}
