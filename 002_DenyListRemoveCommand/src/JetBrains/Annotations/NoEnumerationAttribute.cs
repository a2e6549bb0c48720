using System;

namespace JetBrains.Annotations;

/// <summary>
/// Indicates that the marked parameter is not enumerated.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
sealed class NoEnumerationAttribute : Attribute;
