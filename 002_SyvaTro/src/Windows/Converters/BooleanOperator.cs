namespace SyvaTro.Windows.Converters
{
    /// <summary>
    /// How BooleanConverter combines several values.
    /// </summary>
    public enum BooleanOperator
    {
        And,
        Or
    }
}
