/*
 * Declares an asynchronous key-value cache. Raw byte arrays are stored by string key, alongside
 * typed objects, bulk reads by key list and a full key listing. Lifecycle calls are Init, Flush,
 * Shutdown and DeleteAll. Task helpers save and remove DocTask records, their photos, signs, Cln
 * data and per-task chat messages, and the class constraint limits typed reads to reference types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TaltaRex.Models.TaskModels;
using LorbeRo.Models.ChatModels;


namespace LorbeRo.Services
    {
    public interface ICacheService
    {
        //General stuff

        Task Init();
        Task Delete(string key);

        Task<byte[]> Get(string key);

        Task Ins(string key, byte[] bytes);

        Task InsObject<T>(string key, T obj) where T : class;

        /// <summary>
        /// GetObjects takes no key, so it selects by the type argument alone.
        /// </summary>
        Task<List<T>> GetObjects<T>() where T : class;
        Task<T> GetObject<T>(string key) where T : class;

        Task<IDictionary<string, T>> GetByKeys<T>(IEnumerable<string> keys) where T : class;

        void Shutdown();
        void Flush();

        Task DeleteAll();

        Task<List<string>> GetAllKeys();

        //Task task manipulation
        Task<List<DocTask>> GetTaskListIn();
        Task<List<DocTask>> GetTaskListOut();

        Task FillTaskPhotos(DocTask task, List<string> keys = null);

        Task SaveTask(DocTask task);

        Task RemoveTask(string taskId);



        Task SavePhoto(DocPhoto photo);

        Task RemovePhoto(DocPhoto photo, bool reSaveTask);



        Task SaveSign(DocTask task);

        Task RemoveSign(DocTask task);



        Task SaveCln(DocTask task);
        Task RemoveCln(DocTask task);



        Task<List<ChatMessage>> GetTaskMessages(DocTask task);

        Task SaveTaskMessage(DocTask task, ChatMessage message);

    }
}
