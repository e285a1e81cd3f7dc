/*
 * Loads a SQLite table that maps words to level 1 or 2 from streaming assets into a static
 * dictionary, then answers whether a word is allowed at a given vocabulary level. A caller returns
 * at once if the dictionary exists, or else awaits the load already in progress, so concurrent
 * callers share one attempt. The load checks that the file exists, reads the table on a
 * thread-pool thread, and publishes the dictionary only if the read succeeds. Until then, every
 * word counts as ADULT.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using UnityEngine;
using Utils;

namespace Tools {

public static class YoungVoc
{
    private static string YoungVocFileName => "young_voc_ods_9.db";
    private static string YoungVocRelativePath => Path.Combine("Files", YoungVocFileName);

    private static Dictionary<string, int> YoungVocDict { get; set; }
    private static Task<bool> YoungVocLoadingTask { get; set; }

    public static async Task<bool> TryLoadYoungVocFile()
    {
        if (YoungVocDict != null)
        {
            return true;
        }

        if (YoungVocLoadingTask != null)
        {
            return await YoungVocLoadingTask;
        }

        // The task is stored before awaiting so callers that arrive during the load await this
        // same task.
        YoungVocLoadingTask = TryLoadYoungVocFileInternal();
        return await YoungVocLoadingTask;
    }

    private static async Task<bool> TryLoadYoungVocFileInternal()
    {
        try
        {
            var dbPath = await TryPrepareYoungVocDbFile();
            if (string.IsNullOrWhiteSpace(dbPath))
            {
                return false;
            }

            var youngVocDict = await Task.Run(() => TryLoadYoungVocDictionary(dbPath));
            if (youngVocDict == null)
            {
                return false;
            }

            YoungVocDict = youngVocDict;
            return true;
        }
        catch (System.Exception e)
        {
            Utils.Logger.Log(e.ToString());
            return false;
        }
        finally
        {
            // Clearing the task in finally lets a failed load be retried on the next call; after a
            // success, the dictionary check returns early.
            YoungVocLoadingTask = null;
            TryDeleteYoungVocTmpFile();
        }
    }

    public static bool IsIncludedInWordLevel(string word, VocLevel vocLevel)
    {
        // ADULT admits every word; otherwise the word's level from the table is compared with
        // vocLevel, and words missing from the table count as ADULT.
        return vocLevel == VocLevel.ADULT || vocLevel >= GetWordLevel(word);
    }

    private static VocLevel GetWordLevel(string word)
    {
        if (YoungVocDict == null || !YoungVocDict.TryGetValue(word, out int vocLevel))
        {
            return VocLevel.ADULT;
        }
        // Only stored levels 1 and 2 are expected; any other value triggers the assertion and
        // falls back to ADULT.
        switch (vocLevel)
        {
            case 1:
            return VocLevel.CHILD;
            case 2:
            return VocLevel.TEENAGER;
        }
        AssertTool.ShouldNotBeCalled();
        return VocLevel.ADULT;
    }

    private static Task<string> TryPrepareYoungVocDbFile()
    {
        var dbPath = Path.Combine(Application.streamingAssetsPath, YoungVocRelativePath);
        // A missing file yields null, which makes the loader report false.
        return Task.FromResult(File.Exists(dbPath) ? dbPath : null);
    }

    private static void TryDeleteYoungVocTmpFile()
    {
    }

    private static Dictionary<string, int> TryLoadYoungVocDictionary(string dbPath)
    {
        SqliteConnection connection = null;
        try
        {
            connection = DatabaseTool.OpenDb(dbPath, false, 30);
            var youngVocDb = SqliteHelper.Table<YoungVocDb>(connection);
            // Sized from the row count up front; if a word appears more than once, the indexer
            // keeps the last row's level.
            var youngVocDict = new Dictionary<string, int>(youngVocDb.Count);
            foreach (var entry in youngVocDb)
            {
                youngVocDict[entry.Word] = entry.Level;
            }
            return youngVocDict;
        }
        catch (System.Exception e)
        {
            Utils.Logger.Log(e.ToString());
            // Null tells the caller the read failed, so no dictionary is published.
            return null;
        }
        finally
        {
            if (connection != null)
            {
                DatabaseTool.CloseReadOnlyDatabase(connection);
            }
        }
    }
}

/// <summary>
/// Maps the words_level table's word and level columns onto the properties; the empty constructor
/// allows instances to be built without arguments.
/// </summary>
[Table("words_level")]
public class YoungVocDb
{
    public YoungVocDb(string word, int level)
    {
        Word = word;
        Level = level;
    }
    public YoungVocDb() { }
    
    [Column("word")]
    public string Word { get; set; }
    
    [Column("level")]
    public int Level { get; set; }
}
}
