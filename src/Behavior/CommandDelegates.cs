namespace RenbeTor.Behavior
{
    /// <summary>
    /// CanExecuteCommandDelegate
    /// </summary>
    /// <param name="obj">obj</param>
    /// <returns>True/False</returns>
    public delegate bool CanExecuteCommandDelegate(object obj);

    /// <summary>
    /// ExecuteCommandDelegate
    /// </summary>
    /// <param name="obj">obj</param>
    public delegate void ExecuteCommandDelegate(object obj);
}
