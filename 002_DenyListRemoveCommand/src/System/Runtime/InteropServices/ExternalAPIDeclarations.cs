// ReSharper disable CheckNamespace
using System.Diagnostics;

namespace System.Runtime.InteropServices
{
    /// <summary>
    /// Prevents the GC from performing certain pre or post-interop transitions for statically bound P/Invokes
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class SuppressGCTransitionAttribute : Attribute
    {
    }

    /// <summary>
    /// Represents a marker type for the UnmanagedCallersOnly feature.
    /// Methods marked with UnmanagedCallersOnly can be called directly from native code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class UnmanagedCallersOnlyAttribute : Attribute
    {
        /// <summary>
        /// The calling conventions to use.
        /// </summary>
        public Type[]? CallConvs;

        /// <summary>
        /// Name given to the exported symbol.
        /// </summary>
        public string? EntryPoint;
    }
}

namespace System.Runtime.Versioning
{
    /// <summary>
    /// Indicates that a constructor, method, property or any other member will perform a runtime OS platform check.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class SupportedOSPlatformGuardAttribute : Attribute
    {
        /// <summary>
        /// platformName is discarded. These attribute types exist so the code compiles on .NET
        /// Framework 4.8, which lacks them.
        /// </summary>
        public SupportedOSPlatformGuardAttribute(string platformName)
        {
        }
    }

    /// <summary>
    /// Because of [Conditional], every use of this attribute is dropped from the compiled assembly
    /// unless MULTI_TARGETING_SUPPORT_ATTRIBUTES is defined. It therefore has no runtime effect by
    /// default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class TargetPlatformAttribute : Attribute
    {
        public TargetPlatformAttribute(string platformName)
        {
        }
    }

    /// <summary>
    /// Indicates that a constructor, method, property or any other member will perform a runtime OS platform check.
    /// </summary>
    /// <remarks>
    /// Opposite to <see cref="SupportedOSPlatformGuardAttribute" /> this tells that the target member returns false if the platform is supported.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class UnsupportedOSPlatformGuardAttribute : Attribute
    {
        /// <summary>
        /// Like the other guard attributes here, this one stores nothing. It is read only by
        /// tooling, by type name and constructor argument.
        /// </summary>
        public UnsupportedOSPlatformGuardAttribute(string platformName)
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This attribute has no [Conditional], so its uses are kept. The C# compiler recognises it by
    /// its full name, which is why it is declared in System.Runtime.CompilerServices.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    // ReSharper disable once InconsistentNaming
    sealed class ModuleInitializerAttribute : Attribute
    {
    }

    /// <summary>
    /// Lets the compiler pass the text of another parameter's argument, as Guard does for
    /// paramName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Specifies that the assembly does not use the built-in P/Invoke and COM Interop marshalling
    /// subsystem of the .NET runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class DisableRuntimeMarshallingAttribute : Attribute { }
}

namespace System.Diagnostics
{
    /// <summary>
    /// Hides the marked member from stack traces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
    [Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    sealed class StackTraceHiddenAttribute : Attribute { }
}

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Specifies that a method that will never return under any circumstance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class DoesNotReturnAttribute : Attribute
    {
    }

    /// <summary>Specifies that this constructor sets all required members for the current type, and callers
    /// do not need to set any required members themselves.</summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    sealed class SetsRequiredMembersAttribute : Attribute
    {
    }

    /// <summary>
    /// Specifies that an output is not null even if the corresponding type allows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    sealed class NotNullAttribute : Attribute
    {
    }
}
