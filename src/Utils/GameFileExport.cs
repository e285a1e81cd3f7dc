/*
 * Builds the text of a generated game file, made of a header, one line per round and a final score
 * line, and writes it to disk, reporting any failure as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DrivenGame;
using Game;
using static Utils.GameGenerator;
using Tools;

namespace Utils
{
    public class GameFileExport
    {
        public static String GetTextRounds(List<GameRound> gameRounds)
        {
            var textRounds = "";

            for (var lineNum = 1; lineNum <= gameRounds.Count + 1; lineNum++) // Additional line for the result
            {
                var roundNum = lineNum - 1;
                if (lineNum <= gameRounds.Count)
                {
                    // Numbers below 10 get a leading space so that two-digit columns align.
                    textRounds += (lineNum < 10 ? " " : "") + lineNum;
                    textRounds += ".\t";

                    textRounds += gameRounds[roundNum].HandLettersText;
                }
                else
                {
                    textRounds += "\t\t";
                }

                if (lineNum > 1)
                {
                    textRounds += "\t";
                    var prevRoundNum = roundNum - 1;

                    var bestWord = gameRounds[prevRoundNum].BestWord;

                    textRounds += bestWord.JokerParenthesisWord;
                    textRounds += " \t";

                    textRounds += bestWord.StartingSquare.toStringSpaced();
                    // Points up to 99 get one more space so that three-digit scores line up.
                    textRounds += "  " + (bestWord.Points <= 99 ? " " : "");

                    textRounds += bestWord.Points;
                }

                textRounds += "\n";
            }

            return textRounds;
        }

        // Add header (from GameFileHeader) and max score
        public static String GetGameTxtContent(String rounds, GameSettings gameSettings, Boolean isJokerGame, int odsNum, VocLevel vocLevel, int maxScore)
        {
            // The ods number is written with a ".0" suffix, so 8 becomes 8.0.
            var gameHeader = new GameFileHeader(odsNum + ".0", gameSettings, isJokerGame, vocLevel);

            var textHeader = gameHeader + "\n" + "\n";
            // Scores up to 999 get an extra leading space so that four-digit values align.
            var maxScoreLine = "\t\t\t\t" + (maxScore <= 999 ? " " : "") + maxScore;
            maxScoreLine += "\n" + "\n";

            return textHeader + rounds + maxScoreLine;
        }

        // Returns the error/exception message or null, if everything went well
        public static String GenerateGameTextFile(String gameFilePath, GameGenerator.Game game)
        {
            // A missing parent folder yields a fixed French message without attempting the write.
            // A write failure is logged, and its full exception text is returned.
            String error = null;

            if (!FileTool.DoesFolderExist(Directory.GetParent(gameFilePath).FullName))
            {
                error = "le dossier n'a pas pu être créé";
            }
            else
            {
                try
                {
                    FileTool.WriteIntoFile(gameFilePath, GetGameTxtContent(game), false);
                }
                catch (Exception e)
                {
                    Logger.Log(e.ToString());
                    error = e.ToString();
                }
            }

            return error;
        }

        public static String GetGameTxtContent(GameGenerator.Game game)
        {
            return GetGameTxtContent(GetTextRounds(game.Rounds), game.GameSettings, game.IsJokerGame, game.OdsNum, game.VocLevel, game.MaxScore);
        }
    }
}
