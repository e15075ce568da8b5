/*
 * Declares a contract with one method, Sum, taking two integers.
 */
namespace CSScriptEvaluatorApi
{
    public interface ICalc
    {
        int Sum(int a, int b);
    }
}
