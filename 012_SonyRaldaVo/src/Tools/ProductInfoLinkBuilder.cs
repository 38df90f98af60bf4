/*
 * Appends query parameters to a link: the calling assembly's major.minor version, its revision
 * number as build, the current thread's culture name and its three-letter Windows language name,
 * plus optional product, place and theme values. Each string overload picks the delimiter, reads
 * the version and formats the result in one pass. The Uri overloads turn the Uri into a string,
 * call the matching string overload and parse the result again.
 */
using System;
using System.Reflection;
using System.Threading;

namespace Sony.RaldaVo.tools
{
	public static class ProductInfoLinkBuilder
	{
		public static string Append(string uri)
		{
			// Use '?' to open a query, or '&' if the link already has one. A null uri throws here.
			char paramDelimiter = '?';
			if (-1 != uri.IndexOf('?'))
				paramDelimiter = '&';

			// This is the assembly of the method that called Append, so a string overload reached
			// through a Uri overload sees this class's own assembly.
			Assembly myAssembly = Assembly.GetCallingAssembly();
			AssemblyName myAssemblyName = myAssembly.GetName();
			System.Version myApplicationVersion = myAssemblyName.Version;

			string buildUri = string.Format("{0}{1}version={2}.{3}&build={4}&culture={5}&lang={6}",
				uri, paramDelimiter,
				myApplicationVersion.Major, myApplicationVersion.Minor, myApplicationVersion.Revision,
				Thread.CurrentThread.CurrentCulture.ToString(),
				Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName
				);

			return buildUri;
		}
		/// <summary>
		/// The product text goes into the link as given, with no escaping, so '&amp;' or '=' inside
		/// it become part of the query syntax.
		/// </summary>
		public static string Append(string uri, string product)
		{
			char paramDelimiter = '?';
			if (-1 != uri.IndexOf('?'))
				paramDelimiter = '&';

			Assembly myAssembly = Assembly.GetCallingAssembly();
			AssemblyName myAssemblyName = myAssembly.GetName();
			System.Version myApplicationVersion = myAssemblyName.Version;

			string buildUri = string.Format("{0}{1}product={2}&version={3}.{4}&build={5}&culture={6}&lang={7}",
				uri, paramDelimiter, product,
				myApplicationVersion.Major, myApplicationVersion.Minor, myApplicationVersion.Revision,
				Thread.CurrentThread.CurrentCulture.ToString(),
				Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName
				);

			return buildUri;
		}
		/// <summary>
		/// The place parameter is appended after lang, and its text is not escaped either.
		/// </summary>
		public static string Append(string uri, string product, string place)
		{
			char paramDelimiter = '?';
			if (-1 != uri.IndexOf('?'))
				paramDelimiter = '&';

			Assembly myAssembly = Assembly.GetCallingAssembly();
			AssemblyName myAssemblyName = myAssembly.GetName();
			System.Version myApplicationVersion = myAssemblyName.Version;

			string buildUri = string.Format("{0}{1}product={2}&version={3}.{4}&build={5}&culture={6}&lang={7}&place={8}",
				uri, paramDelimiter, product,
				myApplicationVersion.Major, myApplicationVersion.Minor, myApplicationVersion.Revision,
				Thread.CurrentThread.CurrentCulture.ToString(),
				Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName,
				place
				);

			return buildUri;
		}
		/// <summary>
		/// The theme goes in as thm, formatted with the current culture.
		/// </summary>
		public static string Append(string uri, string product, int theme)
		{
			char paramDelimiter = '?';
			if (-1 != uri.IndexOf('?'))
				paramDelimiter = '&';

			Assembly myAssembly = Assembly.GetCallingAssembly();
			AssemblyName myAssemblyName = myAssembly.GetName();
			System.Version myApplicationVersion = myAssemblyName.Version;

			string buildUri = string.Format("{0}{1}product={2}&version={3}.{4}&build={5}&culture={6}&lang={7}&thm={8}",
				uri, paramDelimiter, product,
				myApplicationVersion.Major, myApplicationVersion.Minor, myApplicationVersion.Revision,
				Thread.CurrentThread.CurrentCulture.ToString(),
				Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName,
				theme.ToString()
				);

			return buildUri;
		}
		/// <summary>
		/// Adds both place and thm, in that order, after lang.
		/// </summary>
		public static string Append(string uri, string product, string place, int theme)
		{
			char paramDelimiter = '?';
			if (-1 != uri.IndexOf('?'))
				paramDelimiter = '&';

			Assembly myAssembly = Assembly.GetCallingAssembly();
			AssemblyName myAssemblyName = myAssembly.GetName();
			System.Version myApplicationVersion = myAssemblyName.Version;

			string buildUri = string.Format("{0}{1}product={2}&version={3}.{4}&build={5}&culture={6}&lang={7}&place={8}&thm={9}",
				uri, paramDelimiter, product,
				myApplicationVersion.Major, myApplicationVersion.Minor, myApplicationVersion.Revision,
				Thread.CurrentThread.CurrentCulture.ToString(),
				Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName,
				place,
				theme.ToString()
				);

			return buildUri;
		}
		/// <summary>
		/// The Uri is turned into a string with ToString, so the link is rebuilt from that text and
		/// then parsed again by new Uri.
		/// </summary>
		public static Uri Append(Uri uri)
		{
			string modUri = ProductInfoLinkBuilder.Append(uri.ToString());
			return new Uri(modUri);
		}
		public static Uri Append(Uri uri, string product)
		{
			string modUri = ProductInfoLinkBuilder.Append(uri.ToString(), product);
			return new Uri(modUri);
		}
		public static Uri Append(Uri uri, string product, string place)
		{
			string modUri = ProductInfoLinkBuilder.Append(uri.ToString(), product, place);
			return new Uri(modUri);
		}
		public static Uri Append(Uri uri, string product, int theme)
		{
			string modUri = ProductInfoLinkBuilder.Append(uri.ToString(), product, theme);
			return new Uri(modUri);
		}
		public static Uri Append(Uri uri, string product, string place, int theme)
		{
			string modUri = ProductInfoLinkBuilder.Append(uri.ToString(), product, place, theme);
			return new Uri(modUri);
		}
	}
}
