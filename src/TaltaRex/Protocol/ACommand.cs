/*
 * Runs one request/response exchange and collects what comes back. Do hands Request to
 * Transfer.ProcessDataAsync, stores the parsed reply in Response, and wraps each following package
 * as a ResItem appended to List, named from Response.FILELIST. The caller's callbacks are invoked
 * from inside those steps, and the returned flag turns false when the reply's state is ERROR or an
 * exception is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using TaltaRex.Common;
using TaltaRex.Models;
using TaltaRex.Services;
using FreshMvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorbeRo;
using Splat;

namespace TaltaRex.Protocol
{
    public class ACommand
    {
        public delegate void HandlerOnGetResponse(AResponse response);
        public delegate void HandlerOnGetItem(ResItem item);
        public delegate void HandlerOnException(Exception e);
        public delegate void HandlerOnBeforeNextItem(string name, int size);

        /// <summary>
        /// One received package: Num is its 1-based package counter and Name the matching FILELIST
        /// entry.
        /// </summary>
        public class ResItem
        {
            private string _objName;
            private string _objExt;

            public int Num { get; set; }
            public string Name { get; set; }
            public byte[] Bytes { get; set; }

            public ResItem(int num, string name, byte[] bytes)
            {
                Num = num;
                Name = name;
                Bytes = bytes;
            }

            private void SplitName()
            {
                // The extension follows the last dot; a name without a dot has none.
                var dot = Name.LastIndexOf('.');
                _objName = dot < 0 ? Name : Name.Substring(0, dot);
                _objExt = dot < 0 ? string.Empty : Name.Substring(dot + 1);
            }

            /// <summary>
            /// The split result is cached, but a name with nothing before its last dot, such as
            /// ".txt", leaves _objName empty and is split again on every call; for "a.b.pdf" the
            /// name is "a.b" and the extension "pdf".
            /// </summary>
            private void CheckAndSplitName()
            {
                if (string.IsNullOrEmpty(_objName)) SplitName();
            }

            public string GetItemName()
            {
                CheckAndSplitName();
                return _objName;
            }

            public string GetItemExt()
            {
                CheckAndSplitName();
                return _objExt;
            }

            /// <summary>
            /// Decodes with code page 1251, unlike the JSON reply, which Transfer decodes as
            /// UTF-16.
            /// </summary>
            public string GetString()
            {
                return Transfer.Reader.StringFromBytes(Bytes);
            }
        }

        public class ResList : List<ResItem>
        {
            public ResList() : base()
            {
            }
        }

        public ARequest Request { get; set; }
        public AResponse Response { get; set; }
        public ResList List { get; set; }

        public ACommand()
        {
            Request = new ARequest();
            Response = new AResponse();
            List = new ResList();
        }

        /// <summary>
        /// Callbacks run one at a time, because the reader awaits each package before reading the
        /// next size. Exceptions raised while writing or reading are not routed to onException;
        /// they reach the caller of Do.
        /// </summary>
        public async Task<bool> Do(HandlerOnGetResponse onGetResponse, HandlerOnGetItem onGetItem, HandlerOnException onException, bool doNormilizeBytes = true, HandlerOnBeforeNextItem onBeforeNextItem = null)
        {
            bool res = true;
            App.Dbg($"doNormilizeBytes = {doNormilizeBytes}");
            await Transfer.ProcessDataAsync(Request, (response) =>
            {
                Response = response;
                App.Dbg("#Response: " + response);
                if (Response.IsError()) res = false;
                onGetResponse?.Invoke(Response);
            }, (bytes, counter) =>
            {
                // Package counter 1 maps to FILELIST[0]; a package beyond the end of FILELIST, or
                // arriving when the reply had no FILELIST, is dropped instead of added to List.
                if (Response == null || Response.FILELIST == null || Response.FILELIST.Length < counter) return;
                ResItem item = new ResItem(counter, Response.FILELIST[counter - 1], bytes);
                List.Add(item);
                onGetItem?.Invoke(List.Last());
            }, (exception) =>
            {
                onException?.Invoke(exception);
                res = false;
            }, doNormilizeBytes, (name, size) =>
            {
                onBeforeNextItem?.Invoke(name, size);
            });

            return res;
        }
    }
}
