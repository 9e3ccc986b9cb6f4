/*
 * Defines a named layout as ordered lines, each listing its elements and flags for keeping blank
 * lines and for joining by precedence.
 */
using System;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{

    public interface IFormatLayout
    {
        string Name { get; }
        ReadOnlyCollection<IFormatLayoutLine> FormatLayoutLines { get; }

    }


    public interface IFormatLayoutLine
    {
        bool IsRetainBlank { get; }
        bool IsJoinable { get; }
        int JoinPrecedence { get; }
        ReadOnlyCollection<String> LineElements { get; }

    }
}
