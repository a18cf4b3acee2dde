/*
 * Two filter modes, Text and Exact, passed to GET commands' Send.
 */
namespace BriraBex.Command
{
    public enum FilterTypeE
    {
        Text,
        Exact
    }
}
