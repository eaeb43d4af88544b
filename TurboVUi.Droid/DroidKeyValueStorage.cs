/*
 * Wraps one SimpleStorage group, named by a path, as string key-value storage. The factory builds
 * and initializes it in one step. Initialize must run before HasKey, Get or Put, since they all
 * use the group it opens.
 */
using PerpetualEngine.Storage;
using TurboVUiAppController;

namespace Droid
{
	public class DroidKeyValueStorage : IKeyValueStorage
	{
		#region Private Fields

		private SimpleStorage _storage;
		private string _path = "";

		#endregion

		#region Constructor

		public DroidKeyValueStorage(string path)
		{
			_path = path;
		}

		#endregion

		#region IMobileKeyValueStorage Members

		public void Initialize()
		{
			// MainActivity.OnCreate gives SimpleStorage the application context before the Forms
			// app is loaded.
			_storage = SimpleStorage.EditGroup(_path);
		}

		public bool HasKey(string key)
		{
			return _storage.HasKey(key);
		}

		public string Get(string key)
		{
			return _storage.Get(key);
		}

		public void Put(string key, string value)
		{
			_storage.Put(key, value);
		}

		public void Close()
		{
		}

		#endregion

		public void Dispose()
		{
			Close();
		}
	}

	public class DroidKeyValueStorageFactory : IKeyValueStorageFactory
	{
		#region IMobileKeyValueStorageFactory Members

		/// <summary>
		/// Returned ready to use, because Initialize has already opened the group.
		/// </summary>
		public IKeyValueStorage Open(string path)
		{
			DroidKeyValueStorage storage = new DroidKeyValueStorage(path);
			storage.Initialize();
			return storage;
		}

		#endregion
	}
}
