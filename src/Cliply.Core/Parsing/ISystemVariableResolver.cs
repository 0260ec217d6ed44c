namespace Cliply.Core.Parsing;

/// <summary>Resolves built-in variables to their current values.</summary>
public interface ISystemVariableResolver
{
    /// <summary>Resolves one built-in variable to its current value.</summary>
    /// <param name="name">Lower-cased variable name (<c>date</c>, <c>clipboard</c>, ...).</param>
    /// <param name="argument">The argument after the colon, exactly as written (case preserved), or empty when none.</param>
    /// <returns>The value to substitute, or <c>null</c> to leave the placeholder untouched in the output.</returns>
    string? Resolve(string name, string argument);
}
