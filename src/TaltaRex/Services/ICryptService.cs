/*
 * Paired encryption and decryption operations on byte arrays.
 */
namespace TaltaRex.Services
{
	public interface ICryptService
	{
		byte[] EncryptBytes(byte[] bytes);
		byte[] DecryptBytes(byte[] bytes);
	}
}
