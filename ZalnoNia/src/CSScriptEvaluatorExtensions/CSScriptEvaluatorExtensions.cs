/*
 * Declares two contracts: one with only Sum, one adding Sub.
 */
namespace CSScriptEvaluatorExtensions
{
    public interface ICalc
    {
        int Sum(int a, int b);
    }

    public interface IFullCalc
    {
        int Sum(int a, int b);
        int Sub(int a, int b);
    }
}
