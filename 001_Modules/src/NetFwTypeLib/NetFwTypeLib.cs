using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
	/// <summary>
	/// Local copy of the firewall type library's rule direction enum; the TypeIdentifier attribute
	/// matches it to the type library's enum.
	/// </summary>
	[TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
	public enum NET_FW_RULE_DIRECTION_
	{
		/// <summary>
		/// The values start at 1, so 0 is not a valid direction. Inbound is 1 and outbound is 2.
		/// </summary>
		NET_FW_RULE_DIR_IN = 1,
		NET_FW_RULE_DIR_OUT,
		NET_FW_RULE_DIR_MAX
	}

	[TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
	public enum NET_FW_ACTION_
	{
		/// <summary>
		/// Block is 0 and allow is 1, so a default-initialized value means block.
		/// </summary>
		NET_FW_ACTION_BLOCK,
		NET_FW_ACTION_ALLOW,
		NET_FW_ACTION_MAX
	}

	/// <summary>
	/// The Guid and DispId values must match the Windows Firewall COM interfaces exactly.
	/// </summary>
	[ComImport]
	[Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
	[TypeIdentifier]
	public interface INetFwRules : System.Collections.IEnumerable
	{
		/// <summary>
		/// Only Add is declared, after a gap for the Count slot before it, and the collection can be
		/// enumerated through IEnumerable.
		/// </summary>
		void _VtblGap1_1();

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Add([In][MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
	}

	[ComImport]
	[Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
	[TypeIdentifier]
	public interface INetFwPolicy2
	{
		/// <summary>
		/// Only the Rules property of the policy object is declared, after a gap for the eleven
		/// slots of the properties before it.
		/// </summary>
		void _VtblGap1_11();

		[DispId(7)]
		INetFwRules Rules
		{
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	/// <summary>
	/// The base rule interface; its members are not called here, so none is declared.
	/// </summary>
	[ComImport]
	[Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
	[TypeIdentifier]
	public interface INetFwRule
	{
	}

	/// <summary>
	/// INetFwRule2 extends INetFwRule, and only the members this tool uses are declared on it; the
	/// gaps keep the slots of the properties left out between them.
	/// </summary>
	[ComImport]
	[Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
	[TypeIdentifier]
	public interface INetFwRule2 : INetFwRule
	{
		[DispId(1)]
		string Name
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		void _VtblGap1_6();

		[DispId(5)]
		int Protocol
		{
			[DispId(5)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(5)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		void _VtblGap2_6();

		/// <summary>
		/// The string is marshalled as a BSTR.
		/// </summary>
		[DispId(9)]
		string RemoteAddresses
		{
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(9)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		void _VtblGap3_2();

		[DispId(11)]
		NET_FW_RULE_DIRECTION_ Direction
		{
			[DispId(11)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(11)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		void _VtblGap4_4();

		[DispId(14)]
		bool Enabled
		{
			[DispId(14)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(14)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		void _VtblGap5_6();

		/// <summary>
		/// Takes the NET_FW_ACTION_ enum values defined above.
		/// </summary>
		[DispId(18)]
		NET_FW_ACTION_ Action
		{
			[DispId(18)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(18)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}
	}
}
