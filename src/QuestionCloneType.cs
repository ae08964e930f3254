/// <summary>
/// Two clone kinds with fixed values: initial clone is 0, repeat clone is 1.
/// </summary>
public enum QuestionCloneType
{
    InitialClone = 0,
    RepeatClone = 1,
}
