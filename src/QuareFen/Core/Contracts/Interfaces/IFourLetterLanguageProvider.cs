namespace QuareFen.Core.Contracts.Interfaces;

public interface IFourLetterLanguageProvider
{
    /// <summary>
    /// Language and region of the user interface, for example "en-US".
    /// </summary>
    string Code { get; }
}
