using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// Where a piece of configuration lives: the machine-wide (all users) store, or the store of
	/// the current user.
	/// </summary>
	public enum ConfigAffinity
	{
		Local,
		LocalMachine,
		Host,
		User,
		PerUser,
		UserRoaming,
		CONTROL_SPECIFIC,
	}

	/// <summary>
	/// One configuration repository: objects kept under a key, per affinity.
	/// </summary>
	public interface IConfigMgr
	{
		/// <summary>
		/// A copy of the object last stored under key, or null.
		/// </summary>
		object GetData(ConfigAffinity affinity, string key);

		/// <summary>
		/// Stores a copy of data under key (in memory until PushToPermanentStorage).
		/// </summary>
		void SetData(ConfigAffinity affinity, string key, object data);

		/// <summary>
		/// Writes the repository to its files.
		/// </summary>
		void PushToPermanentStorage();
	}

	/// <summary>
	/// Keeps the repositories by id. Each repository keeps its machine-wide part in the all-users
	/// folder and its per-user part in the per-user folder, in a file named after the id.
	/// </summary>
	public class ConfigMgrFactory
	{
		private static Hashtable s_repositories = new Hashtable();

		private ConfigMgrFactory()
		{
		}

		public static void InitializeRepository(string repositoryID, string allUsersDir, string perUserDir, bool reset)
		{
			lock (s_repositories)
			{
				s_repositories[repositoryID] = new ConfigMgr(repositoryID, allUsersDir, perUserDir, reset);
			}
		}

		public static IConfigMgr GetInstance(string repositoryID)
		{
			lock (s_repositories)
			{
				IConfigMgr cm = (IConfigMgr)s_repositories[repositoryID];
				if (cm == null)
				{
					throw new KernelException("The configuration repository " + repositoryID + " has not been initialized.");
				}
				return cm;
			}
		}

		private class ConfigMgr : IConfigMgr
		{
			private const string FILE_EXTENSION = ".config";
			private string m_machineFile;
			private string m_userFile;
			private Hashtable m_machineData;
			private Hashtable m_userData;

			public ConfigMgr(string repositoryID, string allUsersDir, string perUserDir, bool reset)
			{
				m_machineFile = Path.Combine(allUsersDir, repositoryID + FILE_EXTENSION);
				m_userFile = Path.Combine(perUserDir, repositoryID + FILE_EXTENSION);
				if (reset)
				{
					m_machineData = new Hashtable();
					m_userData = new Hashtable();
				}
				else
				{
					m_machineData = ReadFile(m_machineFile);
					m_userData = ReadFile(m_userFile);
				}
			}

			private static Hashtable ReadFile(string path)
			{
				if (File.Exists(path))
				{
					try
					{
						using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
						{
							return (Hashtable)new BinaryFormatter().Deserialize(fs);
						}
					}
					catch (SerializationException)
					{
						// A damaged file counts as no stored configuration.
					}
				}
				return new Hashtable();
			}

			private static void WriteFile(string path, Hashtable data)
			{
				FileSystemUtils.CreateDirectoryIfNeeded(Path.GetDirectoryName(path));
				using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					new BinaryFormatter().Serialize(fs, data);
				}
			}

			private Hashtable GetTable(ConfigAffinity affinity)
			{
				switch (affinity)
				{
					case ConfigAffinity.Local:
					case ConfigAffinity.LocalMachine:
					case ConfigAffinity.Host:
						return m_machineData;
					default:
						return m_userData;
				}
			}

			public object GetData(ConfigAffinity affinity, string key)
			{
				byte[] bytes;
				lock (this)
				{
					bytes = (byte[])GetTable(affinity)[key];
				}
				if (bytes == null)
				{
					return null;
				}
				try
				{
					using (MemoryStream ms = new MemoryStream(bytes))
					{
						return new BinaryFormatter().Deserialize(ms);
					}
				}
				catch (SerializationException)
				{
					// Data stored by a version whose type no longer reads back.
					return null;
				}
			}

			public void SetData(ConfigAffinity affinity, string key, object data)
			{
				byte[] bytes = null;
				if (data != null)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						new BinaryFormatter().Serialize(ms, data);
						bytes = ms.ToArray();
					}
				}
				lock (this)
				{
					if (bytes == null)
					{
						GetTable(affinity).Remove(key);
					}
					else
					{
						GetTable(affinity)[key] = bytes;
					}
				}
			}

			public void PushToPermanentStorage()
			{
				lock (this)
				{
					WriteFile(m_machineFile, m_machineData);
					WriteFile(m_userFile, m_userData);
				}
			}
		}
	}

	/// <summary>
	/// Base of the serializable state objects kept in a configuration repository under
	/// ConfigDataKey. Load gives the stored state, or a new object with its defaults; Save stores
	/// it back under the affinity it was loaded with.
	/// </summary>
	[Serializable]
	public abstract class PersistentState
	{
		[NonSerialized]
		private ConfigAffinity m_affinity = ConfigAffinity.User;

		protected abstract string ConfigDataKey { get; }

		public static PersistentState Load(IConfigMgr configMgr, ConfigAffinity affinity, Type type, string configDataKey)
		{
			PersistentState state = configMgr.GetData(affinity, configDataKey) as PersistentState;
			if (state == null || !type.IsInstanceOfType(state))
			{
				state = (PersistentState)Activator.CreateInstance(type, true);
			}
			state.m_affinity = affinity;
			return state;
		}

		public void Save(IConfigMgr configMgr)
		{
			configMgr.SetData(m_affinity, this.ConfigDataKey, this);
		}
	}
}
