using System.Linq;
using Dawg;
using Utils;
using Xunit;

namespace Game.Tests
{
    public class WordsListTests
    {
        [Fact]
        public void WordGraphAnswersWordsPerEditionAndExtensions()
        {
            WordGraphWriter.Load(new[] { "CHAT", "CHATS", "RAT", "RATE" }, new[] { "CHAT", "CHATS", "RAT", "RATE", "ACHAT" });

            Assert.True(WordsList.DoesWordExist("CHAT", 8));
            Assert.False(WordsList.DoesWordExist("CHA", 8));
            Assert.False(WordsList.DoesWordExist("ACHAT", 8));
            Assert.True(WordsList.IsNewInLastOds("ACHAT"));
            Assert.False(WordsList.IsNewInLastOds("RAT"));
            Assert.Equal(new[] { "RATE" }, WordsList.GetPossibleWords("RAT", "", 9, VocLevel.ADULT).ToArray());
        }
    }
}
