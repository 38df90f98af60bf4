using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
	/// <summary>
	/// HRESULT values the interop code returns and compares against.
	/// </summary>
	public static class NativeConstants
	{
		public const int S_OK          = 0;
		public const int S_FALSE       = 1;
		public const int E_NOTIMPL     = unchecked((int)0x80004001);
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int E_POINTER     = unchecked((int)0x80004003);
		public const int E_FAIL        = unchecked((int)0x80004005);
		public const int E_INVALIDARG  = unchecked((int)0x80070057);
	}

	/// <summary>
	/// Win32 RECT: right and bottom are exclusive edges.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public Rectangle Rectangle
		{
			get { return Rectangle.FromLTRB(left, top, right, bottom); }
			set
			{
				left = value.Left;
				top = value.Top;
				right = value.Right;
				bottom = value.Bottom;
			}
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE
	{
		public int cx;
		public int cy;

		public SIZE(Size size)
		{
			cx = size.Width;
			cy = size.Height;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct ULARGE_INTEGER
	{
		public ulong QuadPart;
	}

	/// <summary>
	/// OLE PROPPAGEINFO; a class so that Marshal.PtrToStructure can fill an instance.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public class PROPPAGEINFO
	{
		public uint cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pszTitle;
		public SIZE size;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pszDocString;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pszHelpFile;
		public uint dwHelpContext;
	}

	/// <summary>
	/// Fonts the host application hands out through IHostApplication.GetUIFont.
	/// </summary>
	public enum FontID
	{
		System        = 0,
		FontInterface = 1,
		FontMonospace = 2,
	}

	/// <summary>
	/// A list a caller passes in for the callee to fill with objects.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D20"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjectList
	{
		void AddObject([In, MarshalAs(UnmanagedType.IUnknown)] object obj);
		[PreserveSig]
		int GetCount();
		void GetObject([In] int index, [MarshalAs(UnmanagedType.IUnknown)] out object obj);
	}

	public class ObjectList : IObjectList, IEnumerable
	{
		public void AddObject(object obj)
		{
			myObjects.Add(obj);
		}

		public int GetCount()
		{
			return myObjects.Count;
		}

		public void GetObject(int index, out object obj)
		{
			obj = myObjects[index];
		}

		public int Count
		{
			get { return myObjects.Count; }
		}

		public object this[int index]
		{
			get { return myObjects[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return myObjects.GetEnumerator();
		}

		private readonly List<object> myObjects = new List<object>();
	}
}
