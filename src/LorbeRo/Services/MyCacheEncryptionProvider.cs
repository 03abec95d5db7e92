using System;
using System.Reactive.Linq;
using Akavache;
using FreshMvvm;
using TaltaRex.Services;

namespace LorbeRo.Services
{
    /// <summary>
    /// Encrypts the secure cache with the app's crypt service, the one that protects the traffic.
    /// </summary>
    public class MyCacheEncryptionProvider : IEncryptionProvider
    {
        private readonly ICryptService _crypt = FreshIOC.Container.Resolve<ICryptService>();

        public IObservable<byte[]> EncryptBlock(byte[] block)
        {
            return Observable.Return(_crypt.EncryptBytes(block));
        }

        public IObservable<byte[]> DecryptBlock(byte[] block)
        {
            return Observable.Return(_crypt.DecryptBytes(block));
        }
    }
}
