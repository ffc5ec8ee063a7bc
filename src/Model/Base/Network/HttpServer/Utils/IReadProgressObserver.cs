/*
 * Callback contract that receives an int count of bytes through OnBytesRead.
 */
namespace Assets.Model.Base.Network.HttpServer.Utils
{
	public interface IReadProgressObserver
	{
		void OnBytesRead(int bytesRead);
	}
}
