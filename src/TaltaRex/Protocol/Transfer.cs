/*
 * Carries one request/response exchange over TCP and the framing both directions share: each
 * package is a 4-byte Int32 length in machine byte order followed by that many bytes, and a length
 * of 0 ends the reply. ProcessDataAsync serializes the request and writes it through Writer, which
 * encrypts it, opens TLS and registers the authenticated stream in Base.Current for the client. It
 * then reads through Reader, which picks up that registered stream, decrypts each package and
 * reports it with a counter; package 0 is the JSON reply and package n maps to FILELIST[n-1].
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using TaltaRex.Common;
using TaltaRex.Models;
using FreshMvvm;
using Newtonsoft.Json;
using Splat;
using LorbeRo;
using TaltaRex.Services;
using System.IO;
using Application = Xamarin.Forms.Application;

namespace TaltaRex.Protocol
{
    public class Transfer
    {
        #region # //------------------------------------------------- agent client read /write ---

        public class Reader
        {
            public static string StringFromBytes(byte[] bytes)
            {
                return Encoding.GetEncoding(1251).GetString(bytes);
            }

            public static byte[] GetNormalBytes(byte[] fuckingBytes)
            {
                return Transfer.DecryptBytes(fuckingBytes);
            }

            /// <summary>
            /// Runs the decryption on the thread pool; the caller awaits the result.
            /// </summary>
            public static async Task<byte[]> GetNormalBytesAsync(byte[] fuckingBytes)
            {
                byte[] resBytes = null;
                await Task.Run(() => { resBytes = Transfer.DecryptBytes(fuckingBytes); });
                return resBytes;
            }

            /// <summary>
            /// Returns true both on the zero-length end marker and when it stops after a package
            /// because of the connection check below; failures surface as exceptions. Callbacks get
            /// counters 0, 1, 2 and so on in arrival order.
            /// </summary>
            public static async Task<bool> ReadAsync(TcpClient client, HandlerOnGetBytes onGetBytes,
                bool doNormalizeBytes, HandlerOnBeforeNextPackage onBeforeNextPackage,
                bool dontWaitClientDisconnect = false)
            {
                App.Dbg("client.GetStream");
                var useSsl = Transfer.GetUseSsl();
                useSsl = false;
                NetworkStream networkStream = client.GetStream();
                Stream stream = !useSsl
                    ? (Stream) networkStream
                    : new SslStream(networkStream, false, Transfer.CertificateValidation);

                if (useSsl)
                {
                    var sslStream = stream as SslStream;
                    var host = FreshIOC.Container.Resolve<IAisService>().GetConnectParams().Item1;

                    try
                    {
                        await sslStream.AuthenticateAsClientAsync(host);
                    }
                    catch (Exception e)
                    {
                        App.Dbg("Error on AuthenticateAsClientAsync: " + e.Message);
                        throw;
                    }
                }


                // Prefers the stream registered for this client by Writer.WriteBytesAsync, so the
                // reply is read through the same authenticated TLS stream the request went out on.
                if (Base.Current.TcpStreams.ContainsKey(client)) stream = Base.Current.GetStream(client);

                var counter = 0;
                while (true)
                {
                    App.Dbg($"Read packsize BEGIN");
                    Int32 packsize;
                    try
                    {
                        var microbuff = new byte[4];
                        // The size may come in pieces; a closed connection leaves the rest 0.
                        int sizeReaded = 0, readedNow;
                        while (sizeReaded < sizeof(Int32) && (readedNow = await stream.ReadAsync(microbuff, sizeReaded, sizeof(Int32) - sizeReaded)) > 0)
                            sizeReaded += readedNow;
                        packsize = BitConverter.ToInt32(microbuff, 0);
                    }
                    catch (Exception e)
                    {
                        App.Dbg("error on stream.ReadAsync: " + e.Message);
                        throw;
                    }

                    App.Dbg($"Read packsize END. packsize = {packsize}");
                    // Zero ends the reply normally, and so does the all-zero size left by a
                    // connection closed before the prefix arrived.
                    if (packsize == 0) return true;
                    if (packsize < 0) throw new Exception($"Invalid package size: {packsize}");
                    // Called before the body is read, so listeners learn the package size in
                    // advance.
                    onBeforeNextPackage?.Invoke(counter, packsize);
                    byte[] buffer;
                    using (var packStream = new MemoryStream())
                    {
                        // The buffer is capped at 81920 bytes and each read asks for no more than
                        // what remains, so a 200000-byte package takes at least three reads
                        // (81920, 81920, 36160) and never consumes bytes of the next prefix.
                        var chunk = new byte[Math.Min(packsize, 81920)];
                        var fullreaded = 0;
                        do
                        {
                            App.Dbg($"fullreaded = {fullreaded}");
                            App.Dbg($"begin read");
                            int readed = 0;
                            try
                            {
                                readed = await stream.ReadAsync(chunk, 0, Math.Min(chunk.Length, packsize - fullreaded));
                                App.Dbg($"readed = {readed}");
                            }
                            catch (Exception e)
                            {
                                App.Dbg($"networkStream.ReadAsync exception: {e}");
                                throw;
                            }

                            App.Dbg($"end read");
                            // A zero-byte read mid-package means the peer closed early; the
                            // partial package is discarded by throwing.
                            if (readed == 0) throw new Exception("Connection closed by server");
                            packStream.Write(chunk, 0, readed);
                            fullreaded += readed;
                        } while (fullreaded < packsize);

                        buffer = packStream.ToArray();
                    }

                    App.Dbg("fullreaded");

                    if (buffer.Length > 0)
                    {
                        if (doNormalizeBytes)
                        {
                            App.Dbg("# begin GetNormalBytes");
                            byte[] resBytes = await GetNormalBytesAsync(buffer);
                            App.Dbg("# end GetNormalBytes");
                            App.Dbg("onGetBytes BEGIN");
                            // Awaited, so the handler for one package finishes before the next
                            // size is read, even though it runs on the thread pool.
                            await Task.Run(() => { onGetBytes?.Invoke(resBytes, counter); });

                            App.Dbg("onGetBytes END");
                        }
                        else
                        {
                            // Without normalization the bytes are passed on exactly as received.
                            onGetBytes?.Invoke(buffer, counter);
                        }

                        counter++;
                        // Another package is read only when dontWaitClientDisconnect is false and
                        // the client still reports itself connected; otherwise the loop stops
                        // after this package.
                        if (!dontWaitClientDisconnect && client.Connected) continue;
                    }

                    break;
                }

                return true;
            }
        }

        public static class Writer
        {
            /// <summary>
            /// UTF-16 little-endian, the same encoding ProcessDataAsync uses to decode the reply
            /// JSON.
            /// </summary>
            public static byte[] StringToBytes(string str)
            {
                return Encoding.Unicode.GetBytes(str);
            }

            /// <summary>
            /// With doCrypt false the UTF-16 bytes go out unchanged.
            /// </summary>
            public static byte[] GetBytesForSend(string requestStr, bool doCrypt = true)
            {
                var unprepareBytes = StringToBytes(requestStr);
                if (!doCrypt) return unprepareBytes;
                return Transfer.EncryptBytes(unprepareBytes);
            }

            /// <summary>
            /// The length prefix is the size of the bytes actually sent, taken after encryption.
            /// GetUseSsl returns true, so the TLS branch runs: a stream already registered for the
            /// client is reused, otherwise a new SslStream is authenticated with TLS 1.2 and no
            /// revocation check against the host from the connection parameters, and then
            /// registered for the reader.
            /// </summary>
            public static async Task<int> WriteBytesAsync(TcpClient client, byte[] bytes, bool doCrypt = true)
            {
                NetworkStream networkStream = client.GetStream();
                int packsize = bytes.Length;
                App.Dbg($"packsize = {packsize}");
                byte[] preBuffer = BitConverter.GetBytes(packsize);
                App.Dbg($"preBuffer.Length = {preBuffer.Length}");

                var useSsl = Transfer.GetUseSsl();

                Stream stream = !useSsl
                    ? (Stream) networkStream
                    : Base.Current.GetStream(client);
                if (stream == null)
                {
                    stream = new SslStream(networkStream, false, Transfer.CertificateValidation);
                }

                if (useSsl)
                {
                    var sstream = stream as SslStream;
                    var host = FreshIOC.Container.Resolve<IAisService>().GetConnectParams().Item1;

                    try
                    {
                        if (!sstream.IsAuthenticated)
                        {
                            await sstream.AuthenticateAsClientAsync(host, null, SslProtocols.Tls12, false);
                        }

                        Base.Current.AddStream(client, sstream);
                    }
                    catch (Exception e)
                    {
                        App.Dbg("Error on AuthenticateAsClientAsync: " + e.Message);
                        throw;
                    }
                }

                // Prefix and payload are two separate writes on the same stream; the reader
                // depends on the prefix coming first.
                await stream.WriteAsync(preBuffer, 0, 4);
                App.Dbg("end WriteAsync preBuffer");
                if (!stream.CanWrite)
                {
                    App.Dbg("can not write !!!");
                }

                await stream.WriteAsync(bytes, 0, packsize);
                App.Dbg($"end WriteAsync resBytes.Length = {packsize}");
                return packsize;
            }

            public static async Task<int> WriteAsync(TcpClient client, string request, bool doCrypt = true)
            {
                byte[] bytes = GetBytesForSend(request, doCrypt);
                return await WriteBytesAsync(client, bytes, doCrypt);
            }
        }

        #endregion

        #region Res handler

        public delegate void HandlerOnGetJsonResponse(AResponse response);

        /// <summary>
        /// counter is 0 for the JSON reply and rises by one per following package.
        /// </summary>
        public delegate void HandlerOnGetBytes(byte[] bytes, int counter);

        public delegate void HandlerOnException(Exception e);

        public delegate void HandlerOnBeforeNextPackage(int counter, int packSize);

        public delegate void HandlerOnBeforeNextItem(string aName, int size);

        #endregion

        #region prepare connection

        /// <summary>
        /// The caller owns the returned client; ProcessDataAsync disposes it.
        /// </summary>
        public static async Task<TcpClient> GetTcpClient() => await FreshIOC.Container.Resolve<IAisService>().GetTcpClient();

        public static bool GetUseSsl()
        {
            return true;
        }

        public static byte[] EncryptBytes(byte[] bytes)
        {
            return FreshIOC.Container.Resolve<ICryptService>().EncryptBytes(bytes);
        }

        public static byte[] DecryptBytes(byte[] bytes)
        {
            return FreshIOC.Container.Resolve<ICryptService>().DecryptBytes(bytes);
        }

        /// <summary>
        /// Decrypts through ICryptService, then decodes with code page 1251;
        /// GetNormalStringFromFile applies the same to a file's bytes.
        /// </summary>
        public static string GetNormalStringFromBytes(byte[] fuckingBytes)
        {
            return Reader.StringFromBytes(Reader.GetNormalBytes(fuckingBytes));
        }

        public static string GetNormalStringFromFile(string aFilename)
        {
            return Transfer.GetNormalStringFromBytes(File.ReadAllBytes(aFilename));
        }

        public static async Task ProcessDataAsync(ARequest request, HandlerOnGetJsonResponse onGetJsonResponse = null,
                HandlerOnGetBytes onGetBytes = null, HandlerOnException onException = null, bool doNormilizeBytes = true,
                    HandlerOnBeforeNextItem onBeforeNextItem = null)
        {
            App.Dbg("AsJson start");
            var requestStr = request.AsJson();
            App.Dbg("AsJson end");
            await ProcessDataAsync(requestStr, onGetJsonResponse, onGetBytes, onException, doNormilizeBytes, onBeforeNextItem);
        }

        /// <summary>
        /// Only a failure to get the client is reported through onException, which then ends the
        /// call; exceptions while writing or reading propagate to the caller, and the connection is
        /// still disposed.
        /// </summary>
        public static async Task ProcessDataAsync(string request, HandlerOnGetJsonResponse onGetJsonResponse,
            HandlerOnGetBytes onGetBytes, HandlerOnException onException,
            bool doNormilizeBytes = true, HandlerOnBeforeNextItem onBeforeNextItem = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            TcpClient client;
            try
            {
                client = (await GetTcpClient());
            }
            catch (Exception e)
            {
                App.Dbg(e.Message);
                onException?.Invoke(e);
                return;
            }
            // The connection is closed when the exchange ends, on every path.
            using var connection = client;

            #region Command Write

            App.Dbg("#Command: " + request);
            App.Dbg($"start command write");
            int sended = await Writer.WriteAsync(client, request);
            App.Dbg($"end command write. sendedBytes = {sended}");
            // Nothing was sent, so no reply is awaited.
            if (sended == 0) return;
            AResponse response = null;

            #endregion

            #region Get Response JSON + Other bytes

            App.Dbg("получаем ответ");
            // The reply must come first: package 0 is parsed as UTF-16 JSON into response before
            // any later package is named from its FILELIST.
            var success = await Reader.ReadAsync(client, (bytes, counter) =>
            {
                if (counter == 0)
                {
                    response = JsonConvert.DeserializeObject<AResponse>(Encoding.Unicode.GetString(bytes));
                    // Handlers can see the connection here, but it is disposed when this method
                    // returns.
                    response.client = client;
                    onGetJsonResponse?.Invoke(response);
                }
                else
                {
                    onGetBytes?.Invoke(bytes, counter);
                }
            }, doNormilizeBytes, onBeforeNextPackage: (counter, packSize) =>
            {
                var aName = String.Empty;
                // Package 0 and packages without a FILELIST entry are announced with an empty
                // name; package 2 gets FILELIST[1].
                if (counter > 0 && response != null && response.FILELIST != null && response.FILELIST.Length >= counter)
                {
                    aName = response.FILELIST[counter - 1];
                }
                onBeforeNextItem?.Invoke(aName, packSize);
            },
            false);
            #endregion

            sw.Stop();
            App.Dbg($"#Command End: {sw.ElapsedMilliseconds} ms., res = {success}");
        }


        /// <summary>
        /// Accepts a server certificate only when the platform reports no policy errors for its
        /// chain and name.
        /// </summary>
        private static bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors certificateErrors)
        {
            return certificateErrors == SslPolicyErrors.None;
        }
        #endregion
    }
}
