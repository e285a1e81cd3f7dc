namespace ClientServer
{
    /// <summary>
    /// A retrieved delayed (Dg) match.
    /// </summary>
    public interface IRetrievedDgClassicMatchInfo : IRetrievedBaseClassicMatchInfo
    {
    }
}
