// Stand-in for the NuGet package SerilogTracing.Expressions (not served here): only the member the
// API calls. It hands on to Serilog.Expressions' ExpressionTemplate; events that carry Elapsed show it.
using Serilog.Formatting;
using Serilog.Templates;
using Serilog.Templates.Themes;

namespace SerilogTracing.Expressions;

public static class Formatters
{
    public static ITextFormatter CreateConsoleTextFormatter(TemplateTheme theme = null) =>
        new ExpressionTemplate(
            "[{@t:HH:mm:ss} {@l:u3}] {@m}{#if Elapsed is not null} ({Elapsed:0.000} ms){#end}\n{@x}",
            theme: theme);
}
