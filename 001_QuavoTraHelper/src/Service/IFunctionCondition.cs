namespace QuavoTra.Helper.Service
{
    /// <summary>
    /// A class of condition routines: each method takes the task and returns its routing conditions
    /// as JSON (see FunctionCondition, called through TreeHelper.GetConditionByTask).
    /// </summary>
    public interface IFunctionCondition
    {
    }
}
