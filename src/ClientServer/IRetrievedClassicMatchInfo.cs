namespace ClientServer
{
    /// <summary>
    /// A retrieved live (classic) match.
    /// </summary>
    public interface IRetrievedClassicMatchInfo : IRetrievedBaseClassicMatchInfo
    {
    }
}
