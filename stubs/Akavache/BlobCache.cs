// Stands in for Akavache: BlobCache.Secure, a key/value store in <FilesDir>/Secret/secret.db whose values pass through the app's IEncryptionProvider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;
using Stubs;

namespace Akavache
{
    public interface IEncryptionProvider
    {
        IObservable<byte[]> EncryptBlock(byte[] block);

        IObservable<byte[]> DecryptBlock(byte[] block);
    }

    public static class BlobCache
    {
        static readonly object Gate = new object();
        static SecureBlobCache _secure;

        public static string ApplicationName { get; set; }

        /// <summary>Opened on first use, and again after Shutdown or when the phone's data folder was changed or wiped.</summary>
        public static SecureBlobCache Secure
        {
            get
            {
                // FilesDir is the data folder's "files" (Application.Context.FilesDir of stubs/Android).
                var path = Path.Combine(Phone.Dir("files", "Secret"), "secret.db");
                lock (Gate)
                    return _secure != null && _secure.FileName == path && File.Exists(path) ? _secure : _secure = new SecureBlobCache(path);
            }
        }

        /// <summary>Every change is already on disk, so closing only lets go of the store.</summary>
        public static Task Shutdown()
        {
            lock (Gate)
                _secure = null;
            return Task.CompletedTask;
        }
    }

    public class SecureBlobCache
    {
        class Entry
        {
            public string TypeName;
            public byte[] Data;
        }

        readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        internal readonly string FileName;

        internal SecureBlobCache(string path)
        {
            FileName = path;
            // The store's file exists from the moment it is opened, as a database file would.
            if (!File.Exists(path))
            {
                Save();
                return;
            }
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                for (var count = reader.ReadInt32(); count > 0; count--)
                {
                    var key = reader.ReadString();
                    var typeName = reader.ReadBoolean() ? reader.ReadString() : null;
                    var length = reader.ReadInt32();
                    _entries[key] = new Entry { TypeName = typeName, Data = length < 0 ? null : reader.ReadBytes(length) };
                }
            }
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (_entries)
                return Observable.Return<IEnumerable<string>>(_entries.Keys.ToList());
        }

        /// <summary>A missing key fails with KeyNotFoundException.</summary>
        public IObservable<byte[]> Get(string key)
        {
            return Run(async () =>
            {
                Entry entry;
                lock (_entries)
                    if (!_entries.TryGetValue(key, out entry))
                        throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                return await Decrypt(entry.Data);
            });
        }

        /// <summary>The keys that are present, with their values.</summary>
        public IObservable<IDictionary<string, byte[]>> Get(IEnumerable<string> keys)
        {
            return Run<IDictionary<string, byte[]>>(async () =>
            {
                var result = new Dictionary<string, byte[]>();
                foreach (var key in keys.Distinct())
                {
                    Entry entry;
                    lock (_entries)
                        if (!_entries.TryGetValue(key, out entry))
                            continue;
                    result[key] = await Decrypt(entry.Data);
                }
                return result;
            });
        }

        /// <summary>
        /// Akavache's Insert also takes an optional absolute expiration; this stub has none, so an
        /// entry stays until it is invalidated.
        /// </summary>
        public IObservable<Unit> Insert(string key, byte[] data)
        {
            return Put(key, null, data);
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            return Put(key, typeof(T).FullName, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        public IObservable<T> GetObject<T>(string key)
        {
            return Get(key).Select(Deserialize<T>);
        }

        public IObservable<IDictionary<string, T>> GetObjects<T>(IEnumerable<string> keys)
        {
            return Get(keys).Select(values => (IDictionary<string, T>)values.ToDictionary(p => p.Key, p => Deserialize<T>(p.Value)));
        }

        /// <summary>Every object that was inserted as a T.</summary>
        public IObservable<IEnumerable<T>> GetAllObjects<T>()
        {
            List<string> keys;
            lock (_entries)
                keys = _entries.Where(p => p.Value.TypeName == typeof(T).FullName).Select(p => p.Key).ToList();
            return Get(keys).Select(values => (IEnumerable<T>)values.Values.Select(Deserialize<T>).ToList());
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (_entries)
            {
                _entries.Remove(key);
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (_entries)
            {
                _entries.Clear();
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Flush()
        {
            lock (_entries)
                Save();
            return Observable.Return(Unit.Default);
        }

        IObservable<Unit> Put(string key, string typeName, byte[] data)
        {
            return Run(async () =>
            {
                var stored = await Encrypt(data);
                lock (_entries)
                {
                    _entries[key] = new Entry { TypeName = typeName, Data = stored };
                    Save();
                }
                return Unit.Default;
            });
        }

        /// <summary>Writes the whole store to a new file that then replaces the old one.</summary>
        void Save()
        {
            var tmp = FileName + ".tmp";
            using (var writer = new BinaryWriter(File.Create(tmp)))
            {
                writer.Write(_entries.Count);
                foreach (var pair in _entries)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.TypeName != null);
                    if (pair.Value.TypeName != null)
                        writer.Write(pair.Value.TypeName);
                    writer.Write(pair.Value.Data?.Length ?? -1);
                    if (pair.Value.Data != null)
                        writer.Write(pair.Value.Data);
                }
            }
            File.Move(tmp, FileName, true);
        }

        static IEncryptionProvider Encryption => Locator.Current.GetService<IEncryptionProvider>();

        static async Task<byte[]> Encrypt(byte[] data)
        {
            return data == null || Encryption == null ? data : await Encryption.EncryptBlock(data);
        }

        static async Task<byte[]> Decrypt(byte[] data)
        {
            return data == null || Encryption == null ? data : await Encryption.DecryptBlock(data);
        }

        static T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }

        static IObservable<T> Run<T>(Func<Task<T>> work)
        {
            return work().ToObservable();
        }
    }
}
