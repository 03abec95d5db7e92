/*
 * Keeps tasks, their photos and chat messages in Akavache's encrypted BlobCache.Secure store, with
 * every entry reached through a string key built from a task id. A task is stored as one object
 * under its id, each photo as raw bytes under "{taskId}_img_{photoId}_full" and "_mini", and each
 * message under "{task.ID}_msg_{messageId}". Loading a task list reads all keys once, picks task
 * objects by prefix, then fills each task's photos from one batched byte read. Saving or removing
 * a photo writes the byte entries and, where asked, saves the owning task again so the two stay in
 * step. Init sets the cache name and encryption provider that the other members rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using Newtonsoft.Json;
using LorbeRo.Models.ChatModels;
using Splat;

namespace LorbeRo.Services
{
    public class CacheService : ICacheService
    {
        #region Public methods

        /// <summary>
        /// Sets the application name Akavache uses for its storage and registers
        /// MyCacheEncryptionProvider with Splat as the IEncryptionProvider. Run it before any other
        /// member, since they all go through BlobCache.Secure.
        /// </summary>
        public async Task Init()
        {
            BlobCache.ApplicationName = "LorbeRo";

            Locator.CurrentMutable.RegisterConstant(new MyCacheEncryptionProvider(), typeof(IEncryptionProvider));
        }

        /// <summary>
        /// Walks every key and awaits a read of its raw bytes, one key at a time. The bytes are
        /// neither kept nor written back, so the cache contents stay as they were.
        /// </summary>
        public async Task FixDatetime()
        {
            var keys = await GetAllKeys();
            foreach (var key in keys)
            {
                var bytes = await Get(key);
            }
        }

        /// <summary>
        /// Получить список всех ключей
        /// </summary>
        /// <returns>Список ключей</returns>
        public async Task<List<string>> GetAllKeys()
        {
            // A null key sequence from the cache becomes an empty list, so callers can enumerate
            // the result without a null check.
            return (await BlobCache.Secure.GetAllKeys())?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Adding "_img_" to the id keeps ids that begin alike apart. For taskId "taskin_5", the
        /// key "taskin_5_img_sign_full" matches but "taskin_51_img_sign_full" does not, because the
        /// id must be followed by an underscore.
        /// </summary>
        private List<string> GetTaskImgKeys(List<string> allKeys, string taskId)
        {
            return allKeys
                .Where(s => s.StartsWith(taskId + "_img_"))
                .ToList();
        }

        /// <summary>
        /// Uses the same prefix rule as the image keys, with "_msg_" in place of "_img_". The
        /// caller passes task.ID as text, not task.GetId().
        /// </summary>
        private List<string> GetTaskMsgKeys(List<string> allKeys, string taskId)
        {
            return allKeys
                .Where(s => s.StartsWith(taskId + "_msg_"))
                .ToList();
        }

        /// <summary>
        /// The photo part of the key comes from the creation time, down to milliseconds. Two photos
        /// of one task created in the same millisecond therefore share keys and overwrite each
        /// other's bytes. Saving and loading both use this method, so the format has to stay the
        /// same while cached photos exist.
        /// </summary>
        private string GetPhotoId(DocPhoto photo)
        {
            return photo.CREATE_DATE.ToString("dd.MM.yyyy.HH:mm: ss.fff");
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Удалить объект по указанному ключу
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns></returns>
        public async Task Delete(string key)
        {
            // Every single-key removal in this class, including those in RemoveTask, the photo
            // helpers and GetTaskMessages, ends up in this call.
            await BlobCache.Secure.Invalidate(key);
        }

        /// <summary>
        /// Закрыть кэш
        /// </summary>
        public void Shutdown()
        {
            // Blocks the calling thread until the whole of BlobCache has shut down, which covers
            // all of its caches and not only Secure.
            BlobCache.Shutdown().Wait();
        }

        public void Flush()
        {
            // Blocks the calling thread until the secure cache has written its pending changes.
            BlobCache.Secure.Flush().Wait();
        }

        /// <summary>
        /// Удалить все объекты
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAll()
        {
            // Clears every entry in the secure cache, including tasks, photo bytes and messages.
            await BlobCache.Secure.InvalidateAll();
        }

        public async Task<IDictionary<string, T>> GetByKeys<T>(IEnumerable<string> keys) where T : class
        {
            // A null or empty key set returns an empty dictionary without asking the cache.
            if (keys == null || !keys.Any())
            {
                return new Dictionary<string, T>();
            }
            return await BlobCache.Secure.GetObjects<T>(keys);
        }

        /// <inheritdoc />
        public async Task<byte[]> Get(string key)
        {
            App.Dbg($"    cache: Getting {key} ...");
            var res = await BlobCache.Secure.Get(key);
            App.Dbg($"    cache: Getted ");
            return res;
        }

        public async Task Ins(string key, byte[] bytes)
        {
            await BlobCache.Secure.Insert(key, bytes);
        }

        public async Task InsObject<T>(string key, T obj) where T : class
        {
            App.Dbg($"cache.InsObject: type.FullName = {typeof(T).FullName}");
            // The null check only logs. The object is passed to InsertObject whether it is null or
            // not.
            if (obj == null)
                App.Dbg("obj is null");
            await BlobCache.Secure.InsertObject(key, obj);
        }

        /// <summary>
        /// Получить все объекты
        /// </summary>
        /// <typeparam name="T">Тип данных объектов</typeparam>
        /// <returns></returns>
        public async Task<List<T>> GetObjects<T>() where T : class
        {
            var rs = new List<T>();
            try
            {
                // A missing cache raises KeyNotFoundException here. The exception is caught and
                // logged, and the method returns an empty list.
                rs = (await BlobCache.Secure.GetAllObjects<T>()).ToList();
            }
            catch (KeyNotFoundException)
            {
                Console.WriteLine("Cache not found !!!");
            }

            return rs.ToList();
        }

        #endregion

        #region Get tasks

        /// <summary>
        /// A caller that has already read all keys can pass them in and skip a second scan. When
        /// keys is null, they are read again here.
        /// </summary>
        public async Task FillTaskPhotos(DocTask task, List<string> keys = null)
        {
            if (keys == null)
                keys = await GetAllKeys();
            App.Dbg($"cache:   task {task.GetId()}");
            var photoIdList = GetTaskImgKeys(keys, task.GetId());
            if (photoIdList.Any())
            {
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                App.Dbg("cache: getting all bytes");
                // One batched read fetches the bytes for every image key of the task. The
                // per-photo lookups below only index this dictionary.
                var dict = await BlobCache.Secure.Get(photoIdList);
                stopwatch.Stop();
                App.Dbg("cache: getted all bytes = " + stopwatch.ElapsedMilliseconds);

                // A task with no signature photo gets a new, empty one dated now, so the signature
                // bytes have somewhere to go.
                if (task.SignaturePhoto == null)
                {
                    task.SignaturePhoto = new DocPhoto { CREATE_DATE = DateTime.Now };
                }
                await FillPhotoBytes(task.SignaturePhoto,
                    dict,
                    photoIdList,
                    $"{task.GetId()}_img_sign_full",
                    $"{task.GetId()}_img_sign_mini");
                // FillPhotoBytes touches the photo only when a matching key exists, so ClnPhoto
                // may be null as long as no cln image is cached.
                await FillPhotoBytes(task.ClnPhoto,
                    dict,
                    photoIdList,
                    $"{task.GetId()}_img_cln_full",
                    $"{task.GetId()}_img_cln_mini");
                // Each dated photo is matched through the same creation-time id that SavePhoto
                // used to write it.
                foreach (var p in task.GetPhotosWithDate())
                {
                    await FillPhotoBytes(p,
                        dict,
                        photoIdList,
                        $"{task.GetId()}_img_{GetPhotoId(p)}_full",
                        $"{task.GetId()}_img_{GetPhotoId(p)}_mini");
                }
            }
        }

        /// <summary>
        /// Получить список заданий по префиксу ключа
        /// </summary>
        /// <returns></returns>
        private async Task<List<DocTask>> GetTaskListByPrefix(string prefix)
        {
            App.Dbg($"cache: begin GetTaskListByPrefix {prefix}");
            var keys = await GetAllKeys(); // Ключи всех объектов
            if (keys == null || !keys.Any())
            {
                return new List<DocTask>();
            }

            // Список ключей с указанным префиксом
            var taskKeys = keys?
                .Where(key => key.StartsWith(prefix))
                .Where(key => !key.Contains("_img_"));

            if (!taskKeys.Any())
            {
                return new List<DocTask>();
            }

            // По ключам получаем список заданий
            var taskDictionary = await GetByKeys<DocTask>(taskKeys);
            if (taskDictionary == null || !taskDictionary.Any())
            {
                return new List<DocTask>();
            }

            var tasks = taskDictionary.Values.ToList(); // Список заданий
            if (!tasks.Any())
            {
                return new List<DocTask>();
            }
            // Orders the tasks by CREATE_DATE, newest first.
            tasks = tasks.OrderByDescending(task => task.CREATE_DATE).ToList();
            App.Dbg("cache: tasks count = " + tasks.Count);
            if (!tasks.Any())
            {
                App.Dbg("cache: empty tasklist");
                return tasks;
            }

            // удаляем старый список
            if (keys.Contains("TaskList"))
            {
                // If the key list contains a "TaskList" entry, it is removed, so only per-task
                // entries remain.
                await Delete("TaskList");
            }

            // Добавляем вложения к каждому заданию
            foreach (var task in tasks)
            {
                // Passes on the key list read at the start, so filling photos for N tasks needs no
                // further key scans.
                await FillTaskPhotos(task, keys);
            }
            App.Dbg("cache: getted tasklist");
            App.Dbg("cache: end GetTaskListByPrefix");
            return tasks;
        }

        public async Task<List<DocTask>> GetTaskListIn()
        {
            return await GetTaskListByPrefix("taskin_");
        }

        public async Task<List<DocTask>> GetTaskListOut()
        {
            return await GetTaskListByPrefix("taskout_");
        }

        /// <summary>
        /// Sets ResizedBytes from keyFull and ThumbBytes from keyMini, each only if that exact key
        /// is in keys. A field with no matching key keeps its earlier value. dict must hold an
        /// entry for every key found in keys, or the indexer throws KeyNotFoundException.
        /// </summary>
        public async Task FillPhotoBytes(DocPhoto photo, IDictionary<string, byte[]> dict, IEnumerable<string> keys, string keyFull, string keyMini)
        {
            var fullKeyExists = keys.Where(s => string.Equals(s, keyFull));
            if (fullKeyExists.Any())
            {
                var fullKey = fullKeyExists.ToList()[0];
                var fullBytes = dict[fullKey];
                photo.ResizedBytes = fullBytes;
            }
            var miniKeyExists = keys.Where(s => string.Equals(s, keyMini));
            if (miniKeyExists.Any())
            {
                var miniKey = miniKeyExists.ToList()[0];
                var miniBytes = dict[miniKey];
                photo.ThumbBytes = miniBytes;
            }
        }

        #endregion

        public async Task<T> GetObject<T>(string key) where T : class
        {
            return await BlobCache.Secure.GetObject<T>(key);
        }

        /// <summary>
        /// Сохранить сообщение по заявке
        /// </summary>
        public async Task SaveTaskMessage(DocTask task, ChatMessage message)
        {
            // The key uses task.ID, so task ID 7 and message ID 3 give "7_msg_3". GetTaskMessages
            // finds messages through the same form.
            await InsObject($"{task.ID}_msg_{message.ID}", message);
        }

        /// <summary>
        /// Получить список сообщений по заявке
        /// </summary>
        public async Task<List<ChatMessage>> GetTaskMessages(DocTask task)
        {
            var msgList = new List<ChatMessage>();
            var allKeys = await GetAllKeys();
            var msgKeys = GetTaskMsgKeys(allKeys, task.ID.ToString());
            foreach (var msgKey in msgKeys)
            {
                var chatMessage = await GetObject<ChatMessage>(msgKey);
                // A message still marked as sending is deleted from the cache and left out of the
                // result.
                if (chatMessage.IsSending)
                {
                    await Delete(msgKey);
                }
                else
                {
                    msgList.Add(chatMessage);
                }
            }
            // Results come back in ascending ID order, whatever order the keys were read in.
            msgList = msgList.OrderBy(m => m.ID).ToList();
            return msgList;
        }

        public async Task SaveTask(DocTask task)
        {
            var key = task.GetId();
            App.Dbg($"cache: saving task {key}");
            try
            {
                // The task is stored under GetId() alone. The same id is the prefix of its image
                // keys.
                await InsObject($"{key}", task);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ошибка сохранения таска в кэш: {ex}");
                // The new Exception carries only the original message text, not the original
                // exception object.
                throw new Exception("Ошибка сохранения таска в кэш: " + ex.Message);
            }
            App.Dbg("cache: saved task");
        }

        public async Task RemoveTask(string taskId)
        {
            App.Dbg($"cache: removing task {taskId}");
            // Removes the task object first, then scans all keys for its image entries. Message
            // entries are not touched.
            await Delete($"{taskId}");
            // удалить фото
            var allKeys = await GetAllKeys();
            var imgKeys = GetTaskImgKeys(allKeys, taskId);
            foreach (var imgKey in imgKeys)
            {
                await Delete(imgKey);
            }
            App.Dbg("cache: removed task");
        }

        private async Task SavePhotoFull(string taskId, string photoId, byte[] bytes)
        {
            App.Dbg("  cache: saving photo full");
            await Ins($"{taskId}_img_{photoId}_full", bytes);
            App.Dbg("  cache: saved photo full");
        }

        private async Task SavePhotoMini(string taskId, string photoId, byte[] bytes)
        {
            App.Dbg("  cache: saving photo mini");
            await Ins($"{taskId}_img_{photoId}_mini", bytes);
            App.Dbg("  cache: saved photo mini");
        }

        public async Task SavePhoto_BytesOnly(string taskId, string photoId, byte[] fullBytes, byte[] miniBytes)
        {
            // The full-size entry is written even when there is no thumbnail. The mini entry is
            // written only when miniBytes is not null.
            await SavePhotoFull(taskId, photoId, fullBytes);
            if (miniBytes != null)
                await SavePhotoMini(taskId, photoId, miniBytes);
        }

        private async Task RemovePhotoFull(string taskId, string photoId)
        {
            await Delete($"{taskId}_img_{photoId}_full");
        }

        private async Task RemovePhotoMini(string taskId, string photoId)
        {
            await Delete($"{taskId}_img_{photoId}_mini");
        }

        public async Task RemovePhoto_BytesOnly(string taskId, string photoId)
        {
            // Removes both sizes without checking which of them were stored.
            await RemovePhotoFull(taskId, photoId);
            await RemovePhotoMini(taskId, photoId);
        }

        public async Task SavePhoto(DocPhoto photo)
        {
            App.Dbg("cache: saving photo");
            var taskId = photo.Task.GetId();
            var photoId = GetPhotoId(photo);
            // The bytes are written before the task is saved, so if the task save fails, the
            // images are already in place.
            await SavePhoto_BytesOnly(taskId, photoId, photo.ResizedBytes, photo.ThumbBytes);
            await SaveTask(photo.Task);
            App.Dbg("cache: saved photo");
        }

        public async Task RemovePhoto(DocPhoto photo, bool reSaveTask)
        {
            App.Dbg("cache: removing photo");
            var taskId = photo.Task.GetId();
            var photoId = GetPhotoId(photo);
            await RemovePhoto_BytesOnly(taskId, photoId);
            // With reSaveTask set to false, a caller can remove several photos and save the task
            // once at the end.
            if (reSaveTask)
            {
                await SaveTask(photo.Task);
            }
            App.Dbg("cache: removed photo");
        }

        public async Task SaveSign(DocTask task)
        {
            var taskId = task.GetId();
            App.Dbg("cache: saving sign " + taskId);
            // The fixed id "sign" puts the signature under "{taskId}_img_sign_full" and "_mini",
            // which are the keys FillTaskPhotos reads back.
            var photoId = "sign";
            await SavePhoto_BytesOnly(taskId, photoId, task.SignaturePhoto.ResizedBytes, task.SignaturePhoto.ThumbBytes);
            App.Dbg("cache: saved sign");
        }

        public async Task RemoveSign(DocTask task)
        {
            var taskId = task.GetId();
            App.Dbg("cache: removing sign " + taskId);
            var photoId = "sign";
            await RemovePhoto_BytesOnly(taskId, photoId);
            App.Dbg($"cache: removed sign {task.ID}");
        }

        public async Task SaveCln(DocTask task)
        {
            var taskId = task.GetId();
            App.Dbg("cache: saving sign " + taskId);
            // "cln" is the fixed id for the ClnPhoto entries, matching the "_img_cln_full" and
            // "_img_cln_mini" keys FillTaskPhotos reads.
            var photoId = "cln";
            await SavePhoto_BytesOnly(taskId, photoId, task.ClnPhoto.ResizedBytes, task.ClnPhoto.ThumbBytes);
            App.Dbg("cache: saved sign");
        }

        public async Task RemoveCln(DocTask task)
        {
            var taskId = task.GetId();
            App.Dbg("cache: removing sign " + taskId);
            // Uses the same fixed "cln" id as SaveCln, so both size entries of the client photo
            // are removed.
            var photoId = "cln";
            await RemovePhoto_BytesOnly(taskId, photoId);
            App.Dbg("cache: removed sign " + taskId);
        }
    }
}
