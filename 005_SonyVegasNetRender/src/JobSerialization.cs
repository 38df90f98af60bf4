using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Sony.Vegas.NetRender
{
	/// <summary>
	/// A job (NetRenderArgs) and its segments cross the remoting boundary with every serializable
	/// field but RenderArgs' project: that is the editor's own (the formatter refuses its type even
	/// when it is null), and a copy binds to none.
	/// </summary>
	internal static class JobSerialization
	{
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			foreach (MemberInfo member in FormatterServices.GetSerializableMembers(type))
			{
				FieldInfo field = (FieldInfo)member;
				if (!typeof(Project).IsAssignableFrom(field.FieldType))
					yield return field;
			}
		}

		public static void Write(object args, SerializationInfo info)
		{
			foreach (FieldInfo field in Fields(args.GetType()))
				info.AddValue(field.DeclaringType.Name + "." + field.Name, field.GetValue(args), field.FieldType);
		}

		public static void Read(object args, SerializationInfo info)
		{
			foreach (FieldInfo field in Fields(args.GetType()))
				field.SetValue(args, info.GetValue(field.DeclaringType.Name + "." + field.Name, field.FieldType));
		}
	}
}
