// Stand-in for ScintillaNET: the option values the shell sets. Display options are kept as
// plain state; the stand-in does no syntax styling, folding or indicator drawing.
namespace ScintillaNET;

[Flags]
public enum SearchFlags
{
    None = 0,
    WholeWord = 2,
    MatchCase = 4,
}

public enum FoldAction
{
    Contract = 0,
    Expand = 1,
}

[Flags]
public enum AutomaticFold
{
    None = 0,
    Show = 1,
    Click = 2,
    Change = 4,
}

public enum MarginType
{
    Symbol = 0,
    Number = 1,
}

public enum MarkerSymbol
{
    Circle = 0,
    Background = 22,
    VLine = 9,
    LCorner = 10,
    TCorner = 11,
    BoxPlus = 12,
    BoxPlusConnected = 13,
    BoxMinus = 14,
    BoxMinusConnected = 15,
}

public enum IndicatorStyle
{
    SquiggleLow = 11,
    Box = 6,
}

public enum WrapMode
{
    None = 0,
    Word = 1,
}

public enum WhitespaceMode
{
    Invisible = 0,
    VisibleAlways = 1,
}

public enum IndentView
{
    None = 0,
    LookBoth = 3,
}

public enum Lexer
{
    Null = 1,
    Cpp = 3,
}

public enum Annotation
{
    Hidden = 0,
    Indented = 3,
}

public enum Command
{
    Lowercase = 2340,
    Uppercase = 2341,
}

[Flags]
public enum UpdateChange
{
    Content = 1,
    Selection = 2,
}
