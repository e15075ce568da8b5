/*
 * Declares a calculator contract exposing a HostApp property, and a greeting contract.
 */
namespace CSScriptNativeApi
{
    public interface ICalc
    {
        int Sum(int a, int b);
        HostApp Host { get; set; }
    }

    public interface IScript
    {
        void Hello(string greeting);
    }
}
