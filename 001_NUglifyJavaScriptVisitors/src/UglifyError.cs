namespace NUglify
{
    /// <summary>
    /// One diagnostic as the parser reports it. The line and the column are 1-based. A diagnostic
    /// that is not an error is a warning.
    /// </summary>
    public class UglifyError
    {
        public int ErrorNumber { get; set; }

        public string File { get; set; }

        public int StartLine { get; set; }

        public int StartColumn { get; set; }

        public bool IsError { get; set; }
    }
}
