/*
 * Decides whether a name is a reserved word, with a second set of words that are reserved only in
 * strict code.
 */
using System;
using System.Collections.Generic;

namespace NUglify.JavaScript
{
    /// <summary>
    /// Token kinds that a SourceContext can carry; tests set In on a for-in operator and Await or
    /// Yield on a unary operator.
    /// </summary>
    public enum JSToken
    {
        None,
        In,
        Of,
        Await,
        Yield
    }

    public static class JSScanner
    {
        // The reserved words of ECMAScript; await and yield depend on their context instead.
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.Ordinal)
        {
            "break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete", "do",
            "else", "enum", "export", "extends", "false", "finally", "for", "function", "if", "import", "in",
            "instanceof", "new", "null", "return", "super", "switch", "this", "throw", "true", "try",
            "typeof", "var", "void", "while", "with"
        };

        // Reserved only in strict mode code.
        private static readonly HashSet<string> StrictKeywords = new HashSet<string>(StringComparer.Ordinal)
        {
            "implements", "interface", "let", "package", "private", "protected", "public", "static", "yield"
        };

        /// <summary>
        /// The lookup is ordinal, so it is case-sensitive. IsKeyword("let", false) is false,
        /// IsKeyword("let", true) is true, and "class" is true either way. "await" is in neither
        /// set, so it is always false here.
        /// </summary>
        public static bool IsKeyword(string name, bool strict)
        {
            return Keywords.Contains(name) || (strict && StrictKeywords.Contains(name));
        }
    }
}
