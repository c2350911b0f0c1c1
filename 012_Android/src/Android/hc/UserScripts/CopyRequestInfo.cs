/// <summary>
/// Source and destination path pair for one queued copy request.
/// </summary>
internal class CopyRequestInfo
{
    public string m_SrcPath;
    public string m_DstPath;
}
