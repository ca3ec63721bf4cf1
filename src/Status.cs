/*
 * Internal enumeration with two values, Loading and Ready.
 */
namespace LogAnalyzerUI
{
    internal enum Status
    {
        Loading,
        Ready,
    }
}
