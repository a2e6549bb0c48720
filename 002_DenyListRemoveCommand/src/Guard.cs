/*
 * Throws ArgumentNullException for a null argument and otherwise returns it for inline use; the
 * compiler fills paramName with the caller's argument text, so Guard.AgainstNull(x) reports "x".
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

// ReSharper disable CheckNamespace
static class Guard
{
    /// <returns>Argument can't be null.</returns>
    public static T AgainstNull<T>([NoEnumeration][NotNull] T argument, [CallerArgumentExpression("argument")] string? paramName = null) where T: class
    {
        if (argument == null)
            throw new ArgumentNullException(paramName);

        return argument;
    }
}
