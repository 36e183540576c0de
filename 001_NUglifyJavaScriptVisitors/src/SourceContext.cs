namespace NUglify.JavaScript
{
    /// <summary>
    /// The file that a tree was read from, and the parser that its diagnostics go to.
    /// </summary>
    public class DocumentContext
    {
        public DocumentContext(JSParser parser, string fileContext)
        {
            Parser = parser;
            FileContext = fileContext;
        }

        public JSParser Parser { get; }

        public string FileContext { get; }
    }

    /// <summary>
    /// The place of a node or a token in its document: a 1-based line and a 0-based column.
    /// </summary>
    public class SourceContext
    {
        public SourceContext(DocumentContext document, int startLineNumber, int startColumn, JSToken token = JSToken.None)
        {
            Document = document;
            StartLineNumber = startLineNumber;
            StartColumn = startColumn;
            Token = token;
        }

        public DocumentContext Document { get; }

        public int StartLineNumber { get; }

        public int StartColumn { get; }

        public JSToken Token { get; }

        public bool Is(JSToken token)
        {
            return Token == token;
        }

        public SourceContext Clone()
        {
            return (SourceContext)MemberwiseClone();
        }

        /// <summary>
        /// Reports the error at this place through the parser. The column is reported 1-based. Unless
        /// it is forced, the diagnostic is a warning until the context validator promotes it.
        /// </summary>
        public void HandleError(JSError error, bool forceToError = false)
        {
            Document.Parser.OnCompilerError(new UglifyError
            {
                ErrorNumber = (int)error,
                File = Document.FileContext,
                StartLine = StartLineNumber,
                StartColumn = StartColumn + 1,
                IsError = forceToError
            });
        }
    }
}
