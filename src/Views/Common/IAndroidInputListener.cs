/*
 * Callback that receives an Android input button value and a string.
 */
namespace Assets.Views.Common
{
    public interface IAndroidInputListener
    {
        void OnRecieve(AndroidInputButton button, string str);
    }
}
