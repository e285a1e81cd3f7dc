using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tools;
using Utils;
using Debug = UnityEngine.Debug;

namespace Definitions {

public static class WordsDefinitions {
    private const string BaseDefFolder = "Definitions";
    private const int MaxLettersNumber = 4;
    private static Dictionary<string, int> KeysIdLinesMaps { get; set; }
    private static readonly string ZipRelativePath = Path.Combine(BaseDefFolder, "id_lines");

    public static async Task<bool> LoadAssetsDataAsync()
    {
        try
        {
            var zipLines = await ReadLines(ZipRelativePath);
            if (zipLines.Item1 != null)
                return false;

            KeysIdLinesMaps = new Dictionary<string, int>();

            foreach (var defLine in zipLines.Item2)
            {
                // Format attendu: "xy/123"
                var fields = defLine.Split('/');
                AssertTool.AssertIsTrue(fields.Length == 2);
                KeysIdLinesMaps.Add(fields[0], int.Parse(fields[1]));
            }

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            return false;
        }
    }

    // -- ReadLines() : Version StreamingAssets + zip
    private static async Task<Tuple<String, List<String>>> ReadLines(string filePath)
    {
        byte[] bytes = await ReadStreamingAssetBytesAsync(filePath);
        if (bytes == null || bytes.Length == 0)
        {
            Debug.LogError("LoadAssetsDataAsync: ZIP vide ou introuvable: " + filePath);
            return new Tuple<string, List<string>>("zip vide ou introuvable", null);
        }

        using (var ms = new MemoryStream(bytes))
        using (var archive = new ZipArchive(ms, ZipArchiveMode.Read))
        {
            var entry = archive.Entries.FirstOrDefault();
            if (entry == null)
            {
                Debug.LogError("LoadAssetsDataAsync: aucune entrée dans le zip.");
                return new Tuple<string, List<string>>("aucune entrée dans le zip", null);
            }

            using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
            {
                var lines = new List<string>();
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                    lines.Add(line);

                return new Tuple<string, List<string>>(null, lines);
            }
        }
    }

    // -- ReadDefFiles() : Version StreamingAssets
    private static async Task<Tuple<String, List<String>>> ReadDefFiles(string filePath)
    {
        byte[] bytes = await ReadStreamingAssetBytesAsync(filePath);
        if (bytes == null || bytes.Length == 0)
        {
            Debug.LogError("ReadDefFiles: fichier vide ou introuvable: " + filePath);
            return new Tuple<String, List<String>>("fichier vide ou introuvable", null);
        }

        // On lit directement les bytes comme du texte UTF-8
        using (var ms = new MemoryStream(bytes))
        using (var reader = new StreamReader(ms, Encoding.UTF8))
        {
            var lines = new List<string>();
            string line;

            while ((line = await reader.ReadLineAsync()) != null)
                lines.Add(line);

            return new Tuple<String, List<String>>(null, lines);
        }
    }

    // -- Lecture bas niveau d’un StreamingAsset via UnityWebRequest
    public static async Task<byte[]> ReadStreamingAssetBytesAsync(string relativePath)
    {
        string fullPath = Path.Combine(UnityEngine.Application.streamingAssetsPath, relativePath);

#if UNITY_ANDROID && !UNITY_EDITOR
    using (var www = UnityEngine.Networking.UnityWebRequest.Get(fullPath))
    {
        var op = www.SendWebRequest();
        while (!op.isDone) await Task.Yield();

        if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
            return www.downloadHandler.data;

        Debug.LogError("Erreur lecture StreamingAsset: " + www.error);
        return null;
    }
#else
        // Sur iOS / éditeur / Windows / macOS → fichier réel sur disque
        if (!File.Exists(fullPath))
        {
            Debug.LogError("StreamingAsset introuvable: " + fullPath);
            return null;
        }

        return await Task.Run(() => File.ReadAllBytes(fullPath));
#endif
    }

    public static Boolean CanRetrieveAssetsDef()
    {
        return KeysIdLinesMaps != null;
    }

    public static async Task<Tuple<List<SimplifiedWordDefinition>, String>> GetSimplifiedDefinitions(String normalizedWord)
    {
        AssertTool.AssertNotNull(KeysIdLinesMaps);
        var queryStr = TextTool.Substring(normalizedWord, 0, Math.Min(MaxLettersNumber, normalizedWord.Length));
        if (!KeysIdLinesMaps.TryGetValue(queryStr, out var idStartLine))
        {
            return null;
        }
        AssertTool.AssertIsTrue(normalizedWord.Length >= 2);
        var firstLetter = normalizedWord[0];
        var secondLetter = normalizedWord[1];
        var thirdLetter = (firstLetter == 'D' || firstLetter == 'R') && secondLetter == 'E' && normalizedWord.Length > 2
                ? normalizedWord[2] : ' ';
        Dictionary<char, List<int>> keyIds = null;
        try
        {
            StopwatchUtils.CurrentTickTimeMillis();
            var readLines = await ReadLines(Path.Combine(BaseDefFolder,
                    GetKeyIdFolderName(),
                    GetKeyIdFileName(firstLetter, secondLetter, thirdLetter, true)));
            if (readLines.Item1 != null) {
                Logger.LogError("failed_to_load_key_id_file");
                return new Tuple<List<SimplifiedWordDefinition>, string>(null, "Problème lors de l'affichage de la définition");
            }

            keyIds = new Dictionary<char, List<int>>();
            int id = 0;
            foreach (var line in readLines.Item2)
            {
                if (id >= idStartLine) {
                    var split1 = line.Split('/');
                    AssertTool.AssertIsTrue(split1.Length == 2);
                    if (split1[0].Equals(normalizedWord))
                    {
                        foreach (var defIDStr in split1[1].Split(';'))
                        {
                            var key = defIDStr[0];
                            var defID = int.Parse(defIDStr.Substring(1));
                            var intList = keyIds.ContainsKey(key) ? keyIds[key] : null;
                            if (intList == null) {
                                intList = new List<int>();
                                keyIds.Add(key, intList);
                            }
                            intList.Add(defID);
                                
                        }
                        break;
                    }
                }
                id++;
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e, null);
            return new Tuple<List<SimplifiedWordDefinition>, string>(null, "Problème lors de l'affichage de la définition");
        }
        if (keyIds != null)
        {
            StopwatchUtils.CurrentTickTimeMillis();
            var definitions = new List<SimplifiedWordDefinition>();
            var keys = new List<char>(keyIds.Keys);
            keys.Sort();
            foreach (var firstChar in keys)
            {
                try
                {
                    var readLinesDef = await ReadDefFiles(Path.Combine(BaseDefFolder, GetShortDefFolderName(),
                            GetShortDefFilename(firstChar, true)));
                    if (readLinesDef.Item1 != null) {
                        Modal.ToastManagerLocator.Get().ShowToast("Problème lors de l'affichage de la définition", false, false, false, null);
                        Logger.LogError("failed_to_load_short_def_file");
                        definitions = null;
                        break;
                    }
                    var importantDefIDs = keyIds[firstChar];
                    importantDefIDs.Sort();
                    int id1 = 0;
                    int id = 0, nextImportantIDInt = importantDefIDs[id];
                    foreach (var line in readLinesDef.Item2)
                    {
                        if (id1 == nextImportantIDInt)
                        {
                            var simplifiedDefinition = SimplifiedWordDefinition.parse(line);
                            definitions.Add(simplifiedDefinition);
                            id++;
                            if (id == importantDefIDs.Count)
                            {
                                break;
                            }
                            nextImportantIDInt = importantDefIDs[id];
                        }
                        id1++;
                    }
                    AssertTool.AssertIsTrue(definitions.Any());
                    AssertTool.AssertIsTrue(!definitions.Contains(null));
                } catch (Exception ex)
                {
                    Logger.LogException(ex, null);
                    return new Tuple<List<SimplifiedWordDefinition>, string>(null, "Problème lors de l'affichage de la définition");
                }
            }
            return new Tuple<List<SimplifiedWordDefinition>, string>(definitions, null);
        }
        return null;
    }

    private static string GetKeyIdFileName(char letter1, char letter2, char letter3, bool compressed)
    {
        return "key_" + letter1 + letter2 + (letter3 == ' ' ? "" : letter3.ToString()) + "_id" + (compressed ? "" : ".txt");
    }

    private static string GetKeyIdFolderName()
    {
        return "key_id";
    }

    private static string GetShortDefFolderName()
    {
        return "short_def";
    }

    private static string GetShortDefFilename(char letter, bool compressed)
    {
        return "short_" + letter + "_def" + (compressed ? "" : ".txt");
    }
}
}
