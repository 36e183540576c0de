using System;
using NUglify.JavaScript.Visitors;

namespace NUglify.JavaScript
{
    /// <summary>
    /// The parser's settings and its error channel. Reading JavaScript text into a tree is not part
    /// of this library: the host builds the tree and its scopes.
    /// </summary>
    public class JSParser
    {
        public CodeSettings Settings { get; set; } = new CodeSettings();

        /// <summary>
        /// Installed by a ContextValidationVisitor for as long as it lives.
        /// </summary>
        internal ContextValidationVisitor ContextValidator { get; set; }

        public event EventHandler<ContextErrorEventArgs> CompilerError;

        /// <summary>
        /// Every diagnostic leaves the parser here. The context validator sees it first, so a
        /// warning at the place of a violation reaches the handlers as an error.
        /// </summary>
        internal void OnCompilerError(UglifyError error)
        {
            ContextValidator?.PromoteDiagnostic(error);
            CompilerError?.Invoke(this, new ContextErrorEventArgs { Error = error });
        }
    }

    public class CodeSettings
    {
        public bool StrictMode { get; set; }
    }

    public class ContextErrorEventArgs : EventArgs
    {
        public UglifyError Error { get; set; }
    }

    public enum JSError
    {
        SyntaxError = 1,
        BadReturn,
        BadContinue,
        KeywordUsedAsIdentifier,
        StrictModeNoWith,
        StrictModeDuplicateArgument,
        StrictVarName,
        StrictParamName,
        StrictFunctionName,
        StrictCatchVariable,
        DuplicateLexicalDeclaration
    }
}
